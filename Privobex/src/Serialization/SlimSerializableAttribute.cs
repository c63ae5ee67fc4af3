using System;

namespace Privobex.Serialization
{
    /// <summary>
    /// Marks a class that <see cref="SlimBinaryFormatter"/> and <see cref="Persistence"/> may serialize.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SlimSerializableAttribute : Attribute
    {
    }
}
