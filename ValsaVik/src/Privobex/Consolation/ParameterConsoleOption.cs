/*
 * Wraps one parameter of a command method as an option. Its type and attributes decide whether it
 * is a flag, positional or required, and it starts from the parameter's default value. It then
 * holds whatever SetValue parses or SetFlag sets, until Run passes CurrentValue to the call.
 */
using System;
using System.Reflection;

namespace Privobex.Consolation
{
    internal sealed class ParameterConsoleOption : ConsoleOption
    {
        private ParameterInfo parameter;
        private object value;

        public ParameterConsoleOption(ParameterInfo parameter)
            : base(parameter)
        {
            this.parameter = parameter;
            this.IsFlag = parameter.ParameterType == typeof(bool) || parameter.ParameterType == typeof(bool?);
            this.IsPositional = Attribute.IsDefined(parameter, typeof(PositionalArgumentAttribute));
            this.IsRequired = Attribute.IsDefined(parameter, typeof(RequiredValueAttribute));
            if (parameter.HasDefaultValue)
                this.DefaultValue = parameter.DefaultValue;
            this.value = this.DefaultValue;
        }

        public bool IsPositional { get; }
        public bool IsRequired { get; }
        /// <summary>
        /// Stays false while only the default is held, so a required parameter with a default still
        /// needs an explicit value.
        /// </summary>
        public bool HasValue { get; private set; }

        public override object CurrentValue => this.value;

        public override void SetValue(string valueText)
        {
            this.value = base.ParseValue(valueText, this.parameter.ParameterType);
            this.HasValue = true;
        }
        public override void SetFlag(bool enableDisable)
        {
            this.value = enableDisable;
            this.HasValue = true;
        }
    }
}
