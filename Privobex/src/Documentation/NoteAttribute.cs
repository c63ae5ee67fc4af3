/*
 * Attaches a note, with an optional heading, to a class; repeatable and inherited.
 */
using System;

namespace Privobex.Documentation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class NoteAttribute : Attribute
    {
        public NoteAttribute(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }
        public string Heading { get; set; }
    }
}
