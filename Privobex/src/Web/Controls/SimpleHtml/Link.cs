/*
 * A link element mapping Rel, Href, Type and Media to attributes and, like Img, rejecting inner
 * content.
 */
using System;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public class Link : Element
    {
        public String Rel
        {
            get { return base.GetAttribute("rel"); }
            set { base.AddAttribute("rel", value); }
        }
        public String Href
        {
            get { return base.GetAttribute("href"); }
            set { base.AddAttribute("href", value); }
        }
        public String Type
        {
            get { return base.GetAttribute("type"); }
            set { base.AddAttribute("type", value); }
        }
        public String Media
        {
            get { return base.GetAttribute("media"); }
            set { base.AddAttribute("media", value); }
        }

        /// <summary>
        /// Same compile-time block as Img; the bodies throw NotSupportedException if reached
        /// anyway.
        /// </summary>
        [Obsolete("Not used on img", true)]
        public String InnerText { get { throw new NotSupportedException(); } }
        [Obsolete("Not used on img", true)]
        public String InnerHtml { get { throw new NotSupportedException(); } }
        [Obsolete("Not used on img", true)]
        public ControlCollection Controls { get { throw new NotSupportedException(); } }
        /// <summary>
        /// Any attempt to create child controls throws, so the element stays empty.
        /// </summary>
        protected sealed override ControlCollection CreateControlCollection() { throw new NotSupportedException(); }
    }
}
