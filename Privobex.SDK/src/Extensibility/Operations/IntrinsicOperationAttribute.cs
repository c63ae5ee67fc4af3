/*
 * Marker attribute for classes, inherited by subclasses, at most one per class.
 */
using System;

namespace Privobex.Extensibility.Operations
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class IntrinsicOperationAttribute : Attribute
    {
    }
}
