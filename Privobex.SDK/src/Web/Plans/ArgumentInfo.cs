/*
 * Read-only wrapper over one property that reads its metadata attributes on every access:
 * visibility, display name, alias, output, required and key flags, category, default status,
 * placeholder and editor type. Nothing is cached. With a null property, members return null or
 * false, except Browsable, which returns true.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Configurations;
using Privobex.Web.Controls;

namespace Privobex.Web.Plans
{
    internal readonly struct ArgumentInfo
    {
        private readonly PropertyInfo property;

        private ArgumentInfo(PropertyInfo p) => this.property = p;

        public PropertyInfo Property => this.property;
        /// <summary>
        /// A property without BrowsableAttribute counts as browsable.
        /// </summary>
        public bool Browsable => this.property?.GetCustomAttribute<BrowsableAttribute>()?.Browsable ?? true;
        public string Name => this.property?.Name;
        /// <summary>
        /// Falls back to the property name when there is no DisplayNameAttribute.
        /// </summary>
        public string DisplayName => this.property?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.property?.Name;
        public string Alias => this.property?.GetCustomAttribute<ScriptAliasAttribute>()?.Alias;
        public bool IsOutput => this.property?.GetCustomAttribute<OutputAttribute>() != null;
        public bool IsRequired => (this.property?.GetCustomAttribute<RequiredAttribute>()) != null;
        public bool IsKey => (this.property?.GetCustomAttribute<ConfigurationKeyAttribute>()) != null;
        public string Category => this.property?.GetCustomAttribute<CategoryAttribute>()?.Category;

        public bool IsDefault
        {
            get
            {
                // True only when the declaring type's DefaultPropertyAttribute names this
                // property. A type without that attribute compares the name against null and
                // yields false.
                return this.property != null && this.property.Name == this.property.DeclaringType.GetCustomAttribute<DefaultPropertyAttribute>()?.Name;
            }
        }

        /// <summary>
        /// PlaceholderTextAttribute takes precedence over DefaultValueAttribute. For example, a
        /// default of 5 with no placeholder text yields the boxed 5, which the editor turns into a
        /// string.
        /// </summary>
        public object PlaceholderText => this.property?.GetCustomAttribute<PlaceholderTextAttribute>()?.Text ?? this.property?.GetCustomAttribute<DefaultValueAttribute>()?.Value;

        /// <summary>
        /// Reads through CustomEditorAttribute.EditorType, so an editor given by name is resolved
        /// at this point.
        /// </summary>
        public Type EditorType => this.property?.GetCustomAttribute<CustomEditorAttribute>()?.EditorType;

        public static ArgumentInfo Get(PropertyInfo prop) => new ArgumentInfo(prop);
    }
}
