/*
 * Attaches placeholder text to a property; at most one per property, inherited.
 */
using System;

namespace Privobex.Documentation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PlaceholderTextAttribute : Attribute
    {
        public PlaceholderTextAttribute(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }
    }
}
