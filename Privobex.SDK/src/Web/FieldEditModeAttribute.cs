/*
 * Records how a property should be edited. OperationArgumentEditor reads it to choose between a
 * textarea, a password input and a text input.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class FieldEditModeAttribute : Attribute
    {
        public FieldEditModeAttribute(FieldEditMode fieldEditMode)
        {
            this.EditMode = fieldEditMode;
        }

        public FieldEditMode EditMode { get; }
    }
}
