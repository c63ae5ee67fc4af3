/*
 * Links a class or property to a related type with optional comments; repeatable and inherited.
 */
using System;

namespace Privobex.Documentation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public sealed class SeeAlsoAttribute : Attribute
    {
        public SeeAlsoAttribute(Type type)
        {
            this.Type = type;
        }

        public Type Type { get; private set; }
        public string Comments { get; set; }
    }
}
