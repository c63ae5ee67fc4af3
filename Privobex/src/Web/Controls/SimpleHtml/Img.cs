/*
 * An img element whose Src and Alt map to attributes and which refuses inner content.
 */
using System;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public class Img : Element
    {
        public String Src
        {
            get { return this.GetAttribute("src"); }
            set { this.AddAttribute("src", value); }
        }
        public String Alt
        {
            get { return this.GetAttribute("alt"); }
            set { this.AddAttribute("alt", value); }
        }

        /// <summary>
        /// Marked obsolete as an error, so using these members through Img fails to compile; the
        /// bodies throw NotSupportedException if reached anyway.
        /// </summary>
        [Obsolete("Not used on img", true)]
        public String InnerText { get { throw new NotSupportedException(); } }
        [Obsolete("Not used on img", true)]
        public String InnerHtml { get { throw new NotSupportedException(); } }
        [Obsolete("Not used on img", true)]
        public ControlCollection Controls { get { throw new NotSupportedException(); } }
        /// <summary>
        /// Throwing here makes any attempt to give the element child controls fail, keeping the img
        /// empty.
        /// </summary>
        protected sealed override ControlCollection CreateControlCollection() { throw new NotSupportedException(); }
    }
}
