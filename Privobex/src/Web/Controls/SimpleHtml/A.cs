/*
 * An anchor element whose Href and Target properties read and write the href and target
 * attributes.
 */
using System;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public class A : Element
    {
        public String Href
        {
            get { return base.GetAttribute("href"); }
            set { base.AddAttribute("href", value); }
        }
        public String Target
        {
            get { return base.GetAttribute("target"); }
            set { base.AddAttribute("target", value); }
        }
    }
}
