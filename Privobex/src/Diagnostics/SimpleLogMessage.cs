/*
 * Serializable IMessage with privately set properties and a one-line text form.
 */
using System;

namespace Privobex.Diagnostics
{
    [Serializable]
    public sealed class SimpleLogMessage : IMessage
    {
        public MessageLevel Level { get; private set; }
        public string Message { get; private set; }
        public string Category { get; private set; }
        public string Details { get; private set; }
        public object ContextData { get; private set; }

        public override string ToString()
        {
            // The placeholder appears only when message, category and details are all null or
            // empty.
            if (string.IsNullOrEmpty(this.Category) && string.IsNullOrEmpty(this.Message) && string.IsNullOrEmpty(this.Details))
                return this.Level + ": [Unknown Message]";

            string output = this.Level.ToString();
            // Message wins over category, and details follow a dash: Error with category Db and
            // details Timeout prints "Error: Db - Timeout"; context data never appears.
            if (!string.IsNullOrEmpty(this.Message))
                output += ": " + this.Message;
            else if (!string.IsNullOrEmpty(this.Category))
                output += ": " + this.Category;

            if (!string.IsNullOrEmpty(this.Details))
                output += " - " + this.Details;

            return output;
        }
    }
}
