/*
 * Attaches placeholder text to a property; at most one per property, inherited.
 */
using System;

namespace Privobex.Documentation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PlaceholderTextAttribute : Attribute
    {
        public string Text { get; private set; }
    }
}
