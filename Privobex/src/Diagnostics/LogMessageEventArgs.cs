using System;

namespace Privobex.Diagnostics
{
    /// <summary>
    /// Provides information for an event resulting from a logged event.
    /// </summary>
    [Serializable]
    public sealed class LogMessageEventArgs : EventArgs, IMessage
    {
        public LogMessageEventArgs(MessageLevel level, string message, string category = null, string details = null, object contextData = null)
        {
            this.Level = level;
            this.Message = message;
            this.Category = category;
            this.Details = details;
            this.ContextData = contextData;
        }

        /// <summary>
        /// Gets the log level associated with the event.
        /// </summary>
        public MessageLevel Level { get; private set; }
        /// <summary>
        /// Gets the message associated with the event.
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// Gets the category associated with the event.
        /// </summary>
        public string Category { get; private set; }
        /// <summary>
        /// Gets the details associated with the event.
        /// </summary>
        public string Details { get; private set; }
        /// <summary>
        /// Gets the context data associated with the event.
        /// </summary>
        public object ContextData { get; private set; }
    }
}
