/*
 * Base class for a command-line option built from a member that carries attributes. The
 * constructor takes the option's name, aliases and description from those attributes. Subclasses
 * store and expose the value through CurrentValue, SetValue and SetFlag, and can use ParseValue to
 * turn text into the member's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Privobex.Consolation
{
    internal abstract class ConsoleOption
    {
        public string Name { get; }
        public HashSet<string> Aliases { get; }
        public string Description { get; }
        public bool IsFlag { get; protected set; }
        public object DefaultValue { get; protected set; }

        public abstract object CurrentValue { get; }

        public abstract void SetValue(string valueText);
        public abstract void SetFlag(bool enableDisable);

        protected ConsoleOption(ICustomAttributeProvider source)
        {
            // An explicit ConsoleOptionAttribute name wins; otherwise the member's own Name is
            // used with underscores turned to hyphens, so output_file becomes output-file. The
            // dynamic casts let the runtime type of source pick the matching
            // Attribute.GetCustomAttribute overload.
            string name = ((ConsoleOptionAttribute)Attribute.GetCustomAttribute((dynamic)source, typeof(ConsoleOptionAttribute)))?.Name;
            if (name == null)
                name = ((string)((dynamic)source).Name).Replace('_', '-');

            this.Name = name;
            // Aliases match without regard to case, and duplicate aliases collapse into one entry.
            this.Aliases = new HashSet<string>(
                from a in source.GetCustomAttributes(typeof(ConsoleAliasAttribute), true).Cast<ConsoleAliasAttribute>()
                select a.Alias,
                StringComparer.OrdinalIgnoreCase
            );

            // Description stays null when the member has no DescriptionAttribute.
            var description = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute((dynamic)source, typeof(System.ComponentModel.DescriptionAttribute));
            if (description != null)
                this.Description = description.Description;
        }

        protected object ParseValue(string valueText, Type targetType)
        {
            if (targetType == typeof(string))
                return valueText;

            // A Nullable<T> target is parsed as T, so an int? option given "5" yields 5.
            var nonNullable = Nullable.GetUnderlyingType(targetType) ?? targetType;

            try
            {
                // Enum names match without regard to case. Any conversion failure is rethrown as
                // ConsoleArgumentException naming the option, the text and the target type.
                if (nonNullable.IsEnum)
                    return Enum.Parse(nonNullable, valueText, true);
                else
                    return Convert.ChangeType(valueText, nonNullable);
            }
            catch
            {
                throw new ConsoleArgumentException(
                    string.Format(
                        "Invalid value for {0}: Could not convert \"{1}\" to a valid {2}",
                        this.Name,
                        valueText,
                        nonNullable.Name
                    )
                );
            }
        }
    }
}
