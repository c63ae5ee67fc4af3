/*
 * Attaches a control type to a class. The attribute only stores that type; one is allowed per
 * class, and subclasses do not inherit it.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class CustomSetterAttribute : Attribute
    {
        public CustomSetterAttribute(Type controlType)
        {
            this.ControlType = controlType;
        }

        public Type ControlType { get; }
    }
}
