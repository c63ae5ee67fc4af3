/*
 * One option of a SelectList, with free-form attributes, a submitted value, display text and an
 * optional group label. Its two Render methods, one for SlimHtmlTextWriter and one for
 * HtmlTextWriter, write the same option tag: custom attributes, then value, an optional selected
 * flag, and encoded text.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Represents an item in a <see cref="SelectList"/>.
    /// </summary>
    public sealed class SelectListItem : IAttributeAccessor
    {
        /// <summary>
        /// Determines if the <see cref="SelectListItem"/> is pre-selected.
        /// </summary>
        public bool Selected { get; set; }
        /// <summary>
        /// The text that will be rendered for the item.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// The value which will be submitted, if the item is selected.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Items sharing this label are wrapped together in one optgroup by SelectList; null or
        /// empty means no wrapper.
        /// </summary>
        public string OptionGroup { get; set; }

        public NameValueCollection Attributes { get; } = new NameValueCollection();


        /// <summary>
        /// The item is marked selected if its own flag is set or its Value equals the list's value
        /// ignoring case, so either source alone is enough. A null Value is written as an empty
        /// value attribute, and it counts as matching when the selected value is also null.
        /// </summary>
        internal void Render(SlimHtmlTextWriter writer, string selectedValue)
        {
            writer.WriteStartTag("option");

            foreach (string a in this.Attributes)
                writer.WriteAttribute(a, this.Attributes[a]);

            writer.WriteAttribute("value", this.Value ?? string.Empty);

            if (this.Selected || string.Equals(this.Value, selectedValue, StringComparison.OrdinalIgnoreCase))
                writer.WriteAttribute("selected", "selected", false);

            writer.Write(HtmlTextWriter.TagRightChar);

            // Text is html-encoded, so markup placed in Text shows literally.
            HtmlHelper.WriteEncoded(writer.InnerWriter, this.Text);

            writer.WriteEndTag("option");
        }
        /// <summary>
        /// Mirror of the method above for a plain HtmlTextWriter, used by
        /// SelectList.RenderChildren; a change to the option markup must be made in both.
        /// </summary>
        internal void Render(HtmlTextWriter writer, string selectedValue)
        {
            writer.WriteBeginTag("option");

            foreach (string a in this.Attributes)
                writer.WriteAttribute(a, this.Attributes[a], true);

            writer.WriteAttribute("value", this.Value ?? string.Empty, true);

            if (this.Selected || string.Equals(this.Value, selectedValue, StringComparison.OrdinalIgnoreCase))
                writer.WriteAttribute("selected", "selected", false);

            writer.Write(HtmlTextWriter.TagRightChar);

            writer.WriteEncodedText(this.Text);

            writer.WriteEndTag("option");
        }

        // IAttributeAccessor
        string IAttributeAccessor.GetAttribute(string key) => this.Attributes[key];
        void IAttributeAccessor.SetAttribute(string key, string value) => this.Attributes[key] = value;
    }
}
