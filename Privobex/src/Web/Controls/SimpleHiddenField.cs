/*
 * A hidden value holder whose Value lives in ViewState and is replaced from the posted form on
 * each postback. It never reports a change, so no change event follows. Its child collection is
 * the simple-control wrapper, which derived classes cannot replace.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Represents a hidden input, which is accessible after post from the Key property onward.
    /// </summary>
    public class SimpleHiddenField : Element, ISimplePostControl, IPostBackDataHandler
    {
        /// <summary>
        /// The value which will be posted.
        /// </summary>
        public string Value
        {
            get { return (string)this.ViewState["Value"]; }
            set { this.ViewState["Value"] = value; }
        }

        bool ISimplePostControl.IsParticipatingInPost
        {
            get { return true; }
        }
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            this.Attributes["type"] = "hidden";
            this.Attributes["id"] = this.ClientID;
            this.Attributes["name"] = this.UniqueID;
            this.Attributes["value"] = this.Value;
            base.WriteInnerHtml(writer);
        }
        protected sealed override ControlCollection CreateControlCollection()
        {
            return new SimpleControlCollectionWrapper();
        }
        /// <summary>
        /// Lets the simple post pipeline assign the value directly, bypassing the form.
        /// </summary>
        void ISimplePostControl.SetValue(string value) => this.Value = value;
        void ISimplePostControl.ProcessValidPost()
        {
        }
        string ISimplePostControl.Key
        {
            get { return this.Key; }
            set { this.Key = value; }
        }
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // Reads the form by postDataKey, the UniqueID that WriteInnerHtml writes as the name.
            // When no field of that name was posted, the collection returns null and Value becomes
            // null. Returning false keeps the framework from calling RaisePostDataChangedEvent.
            this.Value = postCollection[postDataKey];

            return false;
        }
        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            return;
        }
    }
}
