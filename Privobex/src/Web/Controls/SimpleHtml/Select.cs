/*
 * A select element that renders its Option children and takes a posted value as its selected
 * value.
 */
using System;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public class Select : Element, ISimplePostControl, ISimpleControl
    {
        private string key;

        /// <summary>
        /// Kept as a "selectedValue" attribute for storage only; WriteInnerHtml skips it and passes
        /// it to each option instead.
        /// </summary>
        public String SelectedValue
        {
            get { return base.GetAttribute("selectedValue"); }
            set { base.AddAttribute("selectedValue", value); }
        }

        /// <summary>
        /// The presence of the multiple attribute is the flag; AddOrRemoveAttribute sets or clears
        /// it.
        /// </summary>
        public Boolean AllowMultiple
        {
            get { return base.GetAttribute("multiple") != null; }
            set { this.AddOrRemoveAttribute("multiple", value); }
        }

        /// <summary>
        /// A new wrapper over Controls is built on each get, so it holds no state of its own.
        /// </summary>
        public ControlCollectionWrapper<Option> Items
        {
            get { return new ControlCollectionWrapper<Option>(this.Controls); }
        }
        
        string ISimplePostControl.Key { get { return this.key; } set { this.key = value; } }
        bool ISimplePostControl.IsParticipatingInPost
        {
            get { return this.Enabled; }
        }
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            writer.WriteBeginTag("select");
            foreach (string name in this.Attributes)
            {
                if (name != "selectedValue")
                    writer.WriteAttribute(name, this.Attributes[name]);
            }
            // The class attribute comes from CssClass, after the copied attributes.
            writer.WriteAttribute("class", this.CssClass);
            writer.Write(HtmlTextWriter.TagRightChar);
            foreach (var option in this.Items)
                option.WriteHtml(writer, this.SelectedValue);
            writer.WriteEndTag("select");
        }
        /// <summary>
        /// A post stores the posted value, which the next render uses to mark matching options.
        /// </summary>
        void ISimplePostControl.SetValue(String value)
        {
            this.SelectedValue = value;
        }
        void ISimplePostControl.ProcessValidPost()
        {
        }
    }
}
