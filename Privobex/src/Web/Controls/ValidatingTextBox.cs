/*
 * A TextBox rendered as a plain input carrying validation attributes (expression, message,
 * required flag) for client script, and joined to the simple-control framework through interface
 * members. Server validation has two routes. ServerValidate handlers are attached to one hidden
 * CustomValidator child created in OnInit or CreateChildControls, and a Func set through
 * ISimpleValidatorEx runs in Validate. Defaults for created validators are registered per
 * validator type in a static dictionary, locked because all instances share it.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    public class ValidatingTextBox : TextBox, ISimpleControl, ISimplePostControl, ISimpleValidationExpression, ISimpleValidator, ISimpleValidatorEx, IMandatoryClientIdPolicyContainer, ISimpleClientResourceConsumer
    {
        public event ServerValidateEventHandler ServerValidate;

        /// <summary>
        /// Keyed by exact validator type and shared across all instances and threads, so every
        /// access is taken under a lock.
        /// </summary>
        private static readonly Dictionary<Type, Delegate> ValidatorDefaultProperties = new Dictionary<Type, Delegate>();

        /// <summary>
        /// Guards the two creation points so that only one CustomValidator is added.
        /// </summary>
        private bool validatorCreated;
        private Func<string, ValidationResults> serverValidate;

        protected ClientScriptManager ClientScript => this.Page.ClientScript;
        internal string Key => this.UniqueID;
        public string DefaultText { get; set; }
        public string ValidatorText { get; set; }
        public ValidatorDisplay ValidatorDisplay { get; set; }
        public bool Required { get; set; }
        public string ValidationExpression { get; set; }
        public ValidationDataType Type { get; set; }
        public IEnumerable<string> AutoCompleteValues { get; set; }
        public bool AllowBrowserAutoComplete { get; set; }

        bool ISimplePostControl.IsParticipatingInPost { get { return this.Enabled; } }

        /// <summary>
        /// A later call for the same validator type replaces the earlier delegate.
        /// </summary>
        public static void SetValidatorDefaultProperties<TValidator>(Action<TValidator> setValidatorPropertiesDelegate) where TValidator : BaseValidator
        {
            lock (ValidatorDefaultProperties)
            {
                ValidatorDefaultProperties[typeof(TValidator)] = setValidatorPropertiesDelegate;
            }
        }
        /// <summary>
        /// Registered defaults run first; client script, Enabled and Display are then forced off,
        /// disabled and None, so defaults cannot turn them back on. The validator becomes a child
        /// of this control.
        /// </summary>
        protected virtual TValidator CreateValidator<TValidator>() where TValidator : BaseValidator, new()
        {
            var validator = new TValidator();

            Delegate setDefaultProperties;
            lock (ValidatorDefaultProperties)
            {
                ValidatorDefaultProperties.TryGetValue(typeof(TValidator), out setDefaultProperties);
            }
            var setProperties = setDefaultProperties as Action<TValidator>;
            if (setProperties != null)
                setProperties(validator);

            validator.EnableClientScript = false;
            validator.Enabled = false;
            validator.Display = ValidatorDisplay.None;
            this.Controls.Add(validator);
            return validator;
        }
        protected override void CreateChildControls()
        {
            if (!this.validatorCreated)
            {
                this.validatorCreated = true;
                // Adding the event copies its current handler list, so handlers added to
                // ServerValidate afterwards do not reach the validator, and a null list adds
                // nothing.
                this.CreateValidator<CustomValidator>().ServerValidate += this.ServerValidate;
            }
            base.CreateChildControls();
        }
        protected override void OnInit(EventArgs e)
        {
            // Creating the validator here when handlers already exist attaches them before
            // CreateChildControls runs.
            if (this.ServerValidate != null && !this.validatorCreated)
            {
                this.validatorCreated = true;
                this.CreateValidator<CustomValidator>().ServerValidate += this.ServerValidate;
            }
            base.OnInit(e);
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // Both writers wrap the same HtmlTextWriter, so PostRender output follows the input
            // directly.
            this.WriteInput(new SlimHtmlTextWriter(writer));
            this.PostRender(new SlimHtmlTextWriter(writer));
        }
        protected virtual void PostRender(SlimHtmlTextWriter writer)
        {
        }
        string ISimpleValidationExpression.FieldName { get { return base.ID; } }
        /// <summary>
        /// Converted by the enum's underlying value.
        /// </summary>
        ValidationType ISimpleValidationExpression.Type { get { return (ValidationType)this.Type; } }
        string ISimpleValidationExpression.Pattern { get { return this.ValidationExpression; } }
        int? ISimpleValidationExpression.MaxLength { get { return null; } }

        Func<string, ValidationResults> ISimpleValidatorEx.ServerValidate { get { return this.serverValidate; } set { this.serverValidate = value; } }
        string ISimpleValidatorEx.Value { get { return this.Text; } set { this.Text = value; } }
        public bool ServerValidateIfNullOrEmpty { get; set; }

        string ISimpleValidationExpression.Message { get { return this.ValidatorText; } }

        /// <summary>
        /// The Func runs only when it is set and either the text is non-empty or
        /// ServerValidateIfNullOrEmpty is true; otherwise an empty ValidationResults is returned.
        /// </summary>
        ValidationResults ISimpleValidator.Validate()
        {
            var validate = ((ISimpleValidatorEx)this).ServerValidate;
            if (validate != null && (this.ServerValidateIfNullOrEmpty || !string.IsNullOrEmpty(this.Text)))
                return validate(this.Text);
            return new ValidationResults();
        }

        void ISimplePostControl.SetValue(string value)
        {
            this.Text = value;
        }
        void ISimplePostControl.ProcessValidPost()
        {
        }
        string ISimplePostControl.Key { get { return base.UniqueID; } set { base.ID = value; } }

        Boolean? IMandatoryClientIdPolicyContainer.IsIdRequired { get { return true; } }

        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
        {
            this.WriteInput(writer);
        }
        /// <summary>
        /// Writes the input whose other attributes WriteHtml gives: its type, the name it posts
        /// under and its value, which a password box leaves out.
        /// </summary>
        protected void WriteInput(SlimHtmlTextWriter writer)
        {
            bool password = this.TextMode == TextBoxMode.Password;
            writer.WriteBeginTag("input");
            writer.WriteAttribute("type", password ? "password" : "text");
            writer.WriteAttribute("name", this.UniqueID);
            if (!password)
                writer.WriteAttribute("value", this.Text);
            // WriteHtml runs between the begin tag and the self-closing end, so overrides may
            // write only attributes.
            this.WriteHtml(writer);
            writer.Write(HtmlTextWriter.SelfClosingTagEnd);
        }
        protected virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.WriteAttribute("id", this.ClientID);

            writer.WriteAttribute("val-expr", this.ValidationExpression);
            writer.WriteAttribute("val-msg", this.ValidatorText);
            writer.Write("val-type", " js-validate", !string.IsNullOrWhiteSpace(this.ValidatorText));

            writer.WriteAttribute("placeholder", this.DefaultText);
            writer.WriteAttribute("style", base.Style.Value);
            writer.WriteAttribute("maxlength", base.MaxLength, "0");

            writer.WriteAttribute("tabindex", this.TabIndex, "0");
            writer.WriteAttribute("title", this.ToolTip, "");
            writer.WriteAttribute("class", this.CssClass, "");

            writer.WriteAttribute("val-req", this.Required);
        }

        /// <summary>
        /// PageComponent.Instance is the only resource here; subclasses such as TimePicker replace
        /// this list.
        /// </summary>
        public virtual IEnumerable<ClientResource> GetClientResources()
        {
            yield return PageComponent.Instance;
        }
    }
}
