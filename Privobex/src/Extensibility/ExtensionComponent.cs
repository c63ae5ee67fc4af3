using System;
using System.Linq;

namespace Privobex.Extensibility
{
    /// <summary>
    /// A type exported by an extension that derives from one of the extensible types.
    /// </summary>
    public sealed class ExtensionComponent
    {
        public Type ComponentType { get; private set; }
        public Type[] ExtensibleTypes { get; private set; }

        public static ExtensionComponent CreateFromType(Type type, Type[] extensibleTypes)
        {
            return new ExtensionComponent
            {
                ComponentType = type,
                ExtensibleTypes = extensibleTypes.Where(t => t.IsAssignableFrom(type)).ToArray()
            };
        }
    }
}
