/*
 * An option element whose Selected flag lives in a field rather than an attribute; Select calls
 * WriteHtml to render each item.
 */
using System;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public sealed class Option : Element
    {
        private bool selected;

        public String Value
        {
            get { return base.GetAttribute("value"); }
            set { base.AddAttribute("value", value); }
        }
        public String OptGroup
        {
            get { return base.GetAttribute("optgroup"); }
            set { base.AddAttribute("optgroup", value); }
        }
        public Boolean Selected
        {
            get { return this.selected; }
            set { this.selected = value; }
        }

        /// <summary>
        /// Writes the option, selected when its flag is set or its value is the select's value.
        /// </summary>
        internal void WriteHtml(SlimHtmlTextWriter writer, String selectedValue)
        {
            writer.WriteBeginTag("option");
            // Every attribute but optgroup is copied, so optgroup is stored but never rendered
            // here.
            foreach (string name in this.Attributes)
            {
                if (name != "optgroup")
                    writer.WriteAttribute(name, this.Attributes[name]);
            }
            // The comparison is exact and case-sensitive: value "2" against selected value "2"
            // adds selected="selected", and "a" against "A" does not.
            if (this.Selected || (selectedValue != null && selectedValue == this.Value))
                writer.WriteAttribute("selected", "selected");
            writer.Write(HtmlTextWriter.TagRightChar);
            // The text is HTML-encoded, and a null text renders as an empty option.
            writer.WriteEncodedText(this.Text ?? string.Empty);
            writer.WriteEndTag("option");
        }
    }
}
