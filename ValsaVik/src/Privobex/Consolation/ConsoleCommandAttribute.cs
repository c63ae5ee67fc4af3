/*
 * Marks a static method as a console command; Run matches this name ignoring case.
 */
using System;

namespace Privobex.Consolation
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ConsoleCommandAttribute : Attribute
    {
        public ConsoleCommandAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }
}
