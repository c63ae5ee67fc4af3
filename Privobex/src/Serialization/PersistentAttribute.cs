/*
 * Marks a property for persistence, inherited by overrides; SlimBinaryFormatter encrypts
 * properties whose Encrypted flag is set.
 */
using System;

namespace Privobex.Serialization
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PersistentAttribute : SlimSerializableAttribute
    {
        public PersistentAttribute()
        {

        }

        public Boolean Encrypted { get; set; }
        public Type CustomSerializer { get; set; }
    }
}
