/*
 * Attaches an extra name to a console option property or parameter; one target may carry several.
 */
using System;

namespace Privobex.Consolation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class ConsoleAliasAttribute : Attribute
    {
        public ConsoleAliasAttribute(string alias)
        {
            this.Alias = alias;
        }

        public string Alias { get; }
    }
}
