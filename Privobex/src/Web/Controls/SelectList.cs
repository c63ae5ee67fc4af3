/*
 * Renders a select element whose options come from Items, grouped into optgroup blocks by
 * OptionGroup, and keeps the chosen value in the element's value attribute. On postback the posted
 * value replaces SelectedValue, and a differing value fires SelectedValueChanged. With
 * AutoPostBack set, the element is marked with data-postback, and a valid post asks JQuery to post
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources;
using System.Linq;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Functions just like a dropdown list.
    /// </summary>
    public class SelectList : Element, IPostBackDataHandler, ITextControl, ISimplePostControl
    {
        public event EventHandler SelectedValueChanged;

        /// <summary>
        /// Kept in ViewState so it persists across postbacks; an unset value reads as false.
        /// </summary>
        public virtual bool AutoPostBack
        {
            get
            {
                if (this.ViewState["AutoPostBack"] != null)
                    return (bool)this.ViewState["AutoPostBack"];
                else
                    return false;
            }
            set
            {
                this.ViewState["AutoPostBack"] = value;
            }
        }

        public List<SelectListItem> Items { get; } = new List<SelectListItem>();
        /// <summary>
        /// Kept in the value attribute, which is also written into the rendered tag. Setting it
        /// marks an item selected when its Value matches ignoring case, and clears Selected on
        /// every other item. Example: setting "b" selects an item valued "B".
        /// </summary>
        public string SelectedValue
        {
            get
            {
                return this.Attributes["value"];
            }
            set
            {
                this.Attributes["value"] = value;
                foreach (var item in this.Items)
                    item.Selected = string.Equals(item.Value, value, StringComparison.OrdinalIgnoreCase);
            }
        }

        bool ISimplePostControl.IsParticipatingInPost
        {
            get { return true; }
        }
        string ITextControl.Text
        {
            get { return this.SelectedValue; }
            set { this.SelectedValue = value; }
        }
        string ISimplePostControl.Key
        {
            get { return this.Key; }
            set { this.Key = value; }
        }

        /// <summary>
        /// Reads the form by UniqueID rather than by postDataKey. A change is reported only when a
        /// value was posted and it differs by ordinal, case-sensitive comparison, so SelectedValue
        /// "a" with "A" posted counts as a change. Returning true is what leads the framework to
        /// call RaisePostDataChangedEvent.
        /// </summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var str = Page.Request.Form[this.UniqueID];
            if (str != null)
            {
                if (this.SelectedValue != str)
                {
                    this.SelectedValue = str;
                    return true;
                }
            }

            return false;
        }
        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            // The delegate is copied before the null check, so removing a handler between the
            // check and the call cannot leave a null invocation.
            var handler = this.SelectedValueChanged;
            if (handler != null)
                handler(this, new EventArgs());
        }
        void ISimplePostControl.SetValue(string value) => this.SelectedValue = value;
        void ISimplePostControl.ProcessValidPost()
        {
            if (this.AutoPostBack)
            {
                JQuery.PostBack(this);
            }
        }

        protected override void Initialize()
        {
            // id and name both use UniqueID, which is the key LoadPostData reads back from the
            // form.
            this.Attributes["id"] = this.UniqueID;
            this.Attributes["name"] = this.UniqueID;
        }
        /// <summary>
        /// AjaxProcessor is always requested; SimpleData is added only when AutoPostBack is on.
        /// </summary>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return BuiltInResources.AjaxProcessor;

            if (this.AutoPostBack)
                yield return BuiltInResources.SimpleData;
        }
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            // Replaces any existing class with the widget classes followed by CssClass before
            // handing off to the element writer.
            this.Attributes["class"] = "ui-widget ui-widget-content ui-corner-all " + this.CssClass;

            if (this.AutoPostBack)
                this.Attributes["data-postback"] = "true";

            base.WriteInnerHtml(writer);
        }

        protected override void RenderChildren(HtmlTextWriter writer)
        {
            // GroupBy keeps groups in order of first appearance, and items with a null or empty
            // OptionGroup are written without an optgroup wrapper. Example: X(g1), Y(none), Z(g1)
            // render as optgroup g1 holding X then Z, followed by Y.
            foreach (var group in this.Items.GroupBy(i => i.OptionGroup))
            {
                if (!string.IsNullOrEmpty(group.Key))
                {
                    writer.WriteBeginTag("optgroup");
                    writer.WriteAttribute("label", group.Key, true);
                    writer.Write(HtmlTextWriter.TagRightChar);
                }

                foreach (var child in group)
                    child.Render(writer, this.SelectedValue);

                if (!string.IsNullOrEmpty(group.Key))
                    writer.WriteEndTag("optgroup");
            }
        }
    }
}
