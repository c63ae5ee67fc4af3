/*
 * Base editor that turns one operation property into a form field. GetFormField takes the label
 * from GeneratedName, the help text from the property's DescriptionAttribute, and the input from
 * BuildEditorHtml. The default input is chosen by FieldEditModeAttribute and bound on the client
 * through a planargvalue data-bind keyed on the property name. Subclasses override BuildEditorHtml
 * or GeneratedName to change either part.
 */
using System.ComponentModel;
using System.Reflection;
using Privobex.Web.Controls;

#nullable enable

namespace Privobex.Web.Plans
{
    public class OperationArgumentEditor
    {
        internal OperationArgumentEditor(in ArgumentInfo argInfo)
        {
            this.ArgInfo = argInfo;
            // Read once at construction. It is null when the property lacks the attribute, and
            // null then selects a plain text input.
            this.EditMode = this.Property?.GetCustomAttribute<FieldEditModeAttribute>()?.EditMode;
        }

        /// <summary>
        /// Assigned by internal code after construction; null! only suppresses the nullable
        /// warning, so the value is null until that assignment.
        /// </summary>
        protected internal IOperationEditorContext EditorContext { get; internal set; } = null!;
        protected FieldEditMode? EditMode { get; }
        protected PropertyInfo Property => this.ArgInfo.Property;
        /// <summary>
        /// The label ends with a colon: DisplayName "Server" gives "Server:", and with no
        /// DisplayName the property name is used.
        /// </summary>
        protected virtual string GeneratedName => $"{this.Property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Property.Name}:";

        private ArgumentInfo ArgInfo { get; }

        protected virtual ISimpleControl BuildEditorHtml()
        {
            // Multiline gives a three-row textarea and Password gives a password input; any other
            // mode, or no attribute, gives a text input.
            Element input = this.EditMode switch
            {
                FieldEditMode.Multiline => new Element("textarea")
                {
                    Attributes = { ["rows"] = "3" }
                },
                FieldEditMode.Password => new Element("input")
                {
                    Attributes = { ["type"] = "password" }
                },
                _ => new Element("input")
                {
                    Attributes = { ["type"] = "text" }
                }
            };
            var argInfo = ArgumentInfo.Get(this.Property);
            object placeholderText = argInfo.PlaceholderText;
            // Boolean properties with neither placeholder text nor a default value show "false" as
            // the placeholder.
            if (placeholderText == null && this.Property.PropertyType == typeof(bool))
                placeholderText = "false";
            if (placeholderText != null)
                input.Attributes["placeholder"] = placeholderText.ToString();

            // The binding key is the property name, not the display name or alias; a property
            // named Timeout gives "planargvalue: Timeout".
            input.Attributes["data-bind"] = "planargvalue: " + this.Property.Name;

            return input;
        }

        public SlimFormField GetFormField()
        {
            var fieldName = this.GeneratedName;

            // Null when the property has no DescriptionAttribute; the value is passed to
            // LiteralHtml unchanged.
            var fieldDescription = this.Property.GetCustomAttribute<DescriptionAttribute>()?.Description;

            return new SlimFormField(fieldName, this.BuildEditorHtml())
            {
                HelpText = new LiteralHtml(fieldDescription)
            };
        }
    }
}
