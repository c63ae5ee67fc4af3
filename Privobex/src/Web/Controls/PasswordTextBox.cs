/*
 * Presents a password field whose Text always reads as a fixed mask, while a posted value is
 * turned into a SecureString by CompressAsPassword and kept in SecureText. CreateChildControls
 * adds a nested hidden field that shares the outer Key and starts with the mask. That child
 * registers the client validation rule. Assignments to Text are ignored, so reading Text yields
 * the mask rather than the password.
 */
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources;
using System.Security;
using System.Linq;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Functions like a <see cref="ValidatingTextBox"/> except that it has myriad options
    /// for protecting the password from being sent through the wire in plaintext.
    /// </summary>
    public class PasswordTextBox : ValidatingTextBox, ISimplePostControl, ISimpleControl
    {
        private DefaultPasswordControl password;

        public PasswordTextBox()
        {
            this.TextMode = TextBoxMode.Password;
        }

        /// <summary>
        /// A masked placeholder; the actual value is held in <see cref="SecureText"/>.
        /// </summary>
        public override string Text
        {
            get { return "********"; }
            set { }
        }
        /// <summary>
        /// The protected string value of the <see cref="PasswordTextBox"/>.
        /// </summary>
        public SecureString SecureText { get; set; }
        public bool Required { get; set; }

        protected override void CreateChildControls()
        {
            this.ClientScript.GetPostBackEventReference(new PostBackOptions(this) { PerformValidation = false });

            // The child is built here and not in the constructor because it copies the outer Key
            // and reads Required when it initializes.
            this.password = new DefaultPasswordControl(this);

            this.Controls.Add(this.password);
        }

        void ISimplePostControl.SetValue(string value)
        {
            this.SecureText = this.CompressAsPassword(value);
        }

        /// <summary>
        /// A posted password goes to SecureText, as through SetValue, since Text ignores it.
        /// </summary>
        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            ((ISimplePostControl)this).SetValue(postCollection[postDataKey]);
            return false;
        }

        /// <summary>
        /// Hidden field that stands in for the password on the page. It holds the outer control so
        /// that its validation registration can use the outer Required flag.
        /// </summary>
        private sealed class DefaultPasswordControl : SimpleHiddenField, IPostBackDataHandler
        {
            private readonly PasswordTextBox outer;

            public DefaultPasswordControl(PasswordTextBox outer)
            {
                this.outer = outer;
                this.Key = outer.Key;
                this.Value = "********";
            }

            public new string Value
            {
                get { return base.Value; }
                set { base.Value = value; }
            }

            protected override void Initialize()
            {
                this.CssClass = "password_default";
                // The client pattern accepts one to sixteen asterisks only: "********" passes,
                // while "secret" or seventeen asterisks do not.
                SD.ValidatingControl(this, "password", this.outer.Required, "^(?:\\*{1,16})$");
            }

            /// <summary>
            /// Does nothing, so a changed value raises no event here.
            /// </summary>
            void IPostBackDataHandler.RaisePostDataChangedEvent() { }
        }
    }
}
