/*
 * A label element whose For property reads and writes the for attribute.
 */
using System;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public sealed class Label : Element
    {
        public String For
        {
            get { return this.GetAttribute("for"); }
            set { this.AddAttribute("for", value); }
        }
    }
}
