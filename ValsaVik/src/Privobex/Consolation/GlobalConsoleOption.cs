/*
 * Option bound to a static property: reads and writes go straight to the property with a null
 * target. A bool or bool? property is treated as a flag.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Privobex.Consolation
{
    internal sealed class GlobalConsoleOption : ConsoleOption
    {
        private PropertyInfo property;

        public GlobalConsoleOption(PropertyInfo property)
            : base(property)
        {
            this.property = property;

            this.IsFlag = (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?));

            // DefaultValue is only recorded from the attribute; it is not assigned to the property
            // here.
            var defaultValue = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
            if (defaultValue != null)
                this.DefaultValue = defaultValue.Value;
        }

        public override object CurrentValue
        {
            get { return this.property.GetValue(null); }
        }

        public override void SetValue(string valueText)
        {
            this.property.SetValue(null, base.ParseValue(valueText, this.property.PropertyType));
        }
        public override void SetFlag(bool enableDisable)
        {
            // A boxed bool can be assigned to both bool and bool? properties.
            this.property.SetValue(null, enableDisable);
        }
    }
}
