using System;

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

        internal void WriteHtml(SlimHtmlTextWriter writer, String selectedValue)
        {
        }
    }
}
