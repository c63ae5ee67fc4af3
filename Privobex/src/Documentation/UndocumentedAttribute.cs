/*
 * Leaves a member out of documentation and introspection; DataDomain skips fields marked with it.
 */
using System;

namespace Privobex.Documentation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class UndocumentedAttribute : Attribute
    {
    }
}
