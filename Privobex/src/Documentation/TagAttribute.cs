/*
 * Attaches a tag string to a class; repeatable and inherited.
 */
using System;

namespace Privobex.Documentation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class TagAttribute : Attribute
    {
        public TagAttribute(string tag)
        {
            this.Tag = tag;
        }

        public string Tag { get; private set; }
    }
}
