using System;

namespace Privobex
{
    /// <summary>
    /// Marks a type or member as internal to the product: it is left out of the documentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class UndisclosedAttribute : Attribute
    {
    }
}
