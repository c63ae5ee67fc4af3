/*
 * Attaches value suggestions to a property, taken either from a provider type or from a fixed
 * list. Each constructor sets only one of the two and leaves the other null.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class SuggestableValueAttribute : Attribute
    {
        public SuggestableValueAttribute(Type suggestionProvider)
        {
            this.SuggestionProvider = suggestionProvider;
        }
        public SuggestableValueAttribute(params string[] staticValues)
        {
            this.StaticValues = staticValues;
        }

        public string[] StaticValues { get; }
        public Type SuggestionProvider { get; }
    }
}
