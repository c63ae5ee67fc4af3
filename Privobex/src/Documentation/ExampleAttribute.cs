/*
 * Marks a class or property with example text; repeatable and inherited by subclasses.
 */
using System;

namespace Privobex.Documentation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public sealed class ExampleAttribute : Attribute
    {
        public ExampleAttribute(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }
    }
}
