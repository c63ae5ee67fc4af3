/*
 * A repeatable, non-inherited class or struct attribute that exposes one read-only original type
 * name.
 */
using System;

namespace Privobex.Serialization
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed partial class PersistFromAttribute : Attribute
    {
        private readonly String originalTypeName;

        public String OriginalTypeName { get { return this.originalTypeName; } }
    }
}
