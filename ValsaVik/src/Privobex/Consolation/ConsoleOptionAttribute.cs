/*
 * Gives a property an explicit option name, in place of the name ConsoleOption derives from the
 * member; at most one per property.
 */
using System;

namespace Privobex.Consolation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ConsoleOptionAttribute : Attribute
    {
        public ConsoleOptionAttribute()
        {
        }
        public ConsoleOptionAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }
    }
}
