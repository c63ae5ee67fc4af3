/*
 * Renders a text input whose value, validation settings and autocomplete options live in
 * ViewState. Initialize sets the input's attributes, registers autocomplete scripting when
 * candidate values or a lookup function exist, and registers client validation through
 * SD.ValidatingControl. On postback the posted text lands in Value, and ServerValidate runs
 * through ISimpleValidator. ProcessRequestAsync answers autocomplete requests with a JSON array
 * from the lookup function. WriteHtml writes the input, plus a datalist of fixed values when
 * browser autocomplete is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Behaves like a <see cref="TextBox"/>, but has additional validation and AutoComplete attributes.
    /// </summary>
    public class SimpleInput : Element, ISimplePostControl, ISimpleControl, ISimpleValidatorEx, ISimpleValidationExpression, ISimpleValidator, IAttributeAccessor, IPostBackDataHandler, ISimpleEventProcesser
    {
        /// <summary>
        /// A sequence of strings that represent the AutoCompleteValues for the 
        /// text box. These will be rendered in the Datalist, so that the browser
        /// can present them to the user while they type.
        /// </summary>
        public IEnumerable<string> AutoCompleteValues
        {
            // The stored sequence is enumerated again each time it is used: once when WriteHtml
            // writes the datalist, and once when ProcessValidPost copies it with ToArray.
            get { return (IEnumerable<string>)this.ViewState["AutoCompleteValues"]; }
            set { this.ViewState["AutoCompleteValues"] = value; }
        }
        /// <summary>
        /// A method that will return the AutoCompleteValues matching the given sequence of 
        /// characters.
        /// </summary>
        public Func<string, Task<IEnumerable<string>>> GetAutoCompleteValues { get; set; }
        /// <summary>
        /// The current value, which can be read on the server, after post.
        /// </summary>
        public string Value
        {
            get { return (string)this.ViewState["Value"]; }
            set { this.ViewState["Value"] = value; }
        }
        /// <summary>
        /// The name of the field that will be validated.
        /// </summary>
        public string FieldName
        {
            get { return (string)this.ViewState["FieldName"]; }
            set { this.ViewState["FieldName"] = value; }
        }
        /// <summary>
        /// A default value, displayed when it equals Text.
        /// </summary>
        public string DefaultText
        {
            get { return (string)this.ViewState["DefaultText"]; }
            set { this.ViewState["DefaultText"] = value; }
        }
        /// <summary>
        /// Determines if the value cannot be empty or null, or all whitespace, or
        /// match the Default.
        /// </summary>
        public bool Required
        {
            // An unset entry reads as false; ServerValidateIfNullOrEmpty and
            // AllowBrowserAutoComplete below default the same way.
            get { return this.ViewState["Required"] == null ? false : (bool)this.ViewState["Required"]; }
            set { this.ViewState["Required"] = value; }
        }
        /// <summary>
        /// A type that will be checked during validation.
        /// </summary>
        public ValidationType Type
        {
            // An unset entry reads as ValidationType.None.
            get { return this.ViewState["Type"] == null ? ValidationType.None : (ValidationType)this.ViewState["Type"]; }
            set { this.ViewState["Type"] = value; }
        }
        /// <summary>
        /// Pattern for regex, required when the Type is ValidationType.RegEx
        /// </summary>
        public string Pattern
        {
            get { return (string)this.ViewState["Pattern"]; }
            set { this.ViewState["Pattern"] = value; }
        }
        /// <summary>
        /// Manual message, required when the Type is ValidationType.RegEx
        /// </summary>
        public string ValidatorText
        {
            get { return (string)this.ViewState["ValidatorText"]; }
            set { this.ViewState["ValidatorText"] = value; }
        }
        /// <summary>
        /// A maximum number of characters that can be entered.
        /// </summary>
        public int? MaxLength
        {
            // Null means no maxlength attribute is written.
            get { return (int?)this.ViewState["MaxLength"]; }
            set { this.ViewState["MaxLength"] = value; }
        }
        /// <summary>
        /// A method that returns <see cref="ValidationResults"/>. Will be executed if other client-side validation is successful.
        /// </summary>
        public Func<string, ValidationResults> ServerValidate { get; set; }
        /// <summary>
        /// If <see cref="ServerValidate"/> is specified, the value to determine if the server validation
        /// method should be called, if no other validation errors exist.
        /// </summary>
        public bool ServerValidateIfNullOrEmpty
        {
            // As Validate reads it, true lets ServerValidate run for every value, empty ones
            // included, while false limits it to non-empty values.
            get { return (bool)(this.ViewState["ServerValidateIfNullOrEmpty"] ?? false); }
            set { this.ViewState["ServerValidateIfNullOrEmpty"] = value; }
        }
        /// <summary>
        /// Specifies the "autocomplete" attribute of the HTML input.
        /// </summary>
        public bool AllowBrowserAutoComplete
        {
            // Besides setting the autocomplete attribute, this gives the input a new random ID in
            // Initialize when a suggestion source also exists.
            get { return (bool)(this.ViewState["AllowBrowserAutoComplete"] ?? false); }
            set { this.ViewState["AllowBrowserAutoComplete"] = value; }
        }

        /// <summary>
        /// The validation message is ValidatorText.
        /// </summary>
        string ISimpleValidationExpression.Message
        {
            get { return this.ValidatorText; }
        }
        bool ISimplePostControl.IsParticipatingInPost
        {
            get { return true; }// The SimpleInput, due to the HTML attribute, will be posting data.
        }
        protected override void Initialize()
        {
            // CssClass is overwritten here, so a class set before Initialize is replaced by "txt
            // input".
            this.CssClass = "txt input";

            // Copies the current Value into the value attribute, so the rendered input shows it.
            this.Attributes["value"] = this.Value;

            // Browser autocomplete is switched on only when it is allowed and no suggestion source
            // exists. Example: AllowBrowserAutoComplete true with AutoCompleteValues set gives
            // autocomplete off and a fresh 32-digit ID, which WriteHtml then uses to link the
            // datalist.
            if (this.AllowBrowserAutoComplete  && this.AutoCompleteValues == null && this.GetAutoCompleteValues == null)
            {
                this.Attributes["autocomplete"] = "on";
            }
            else
            {
                this.Attributes["autocomplete"] = "off";
                if (this.AllowBrowserAutoComplete)
                    this.ID = Guid.NewGuid().ToString("N");
            }

            this.Attributes["autocorrect"] = "off";
            this.Attributes["id"] = this.ClientID;
            this.Attributes["name"] = this.UniqueID;

            // A disabled input gets neither autocomplete scripting nor validation registration.
            if (this.IsEnabled)
            {
                if (this.AutoCompleteValues != null || this.GetAutoCompleteValues != null)
                {
                    // The script source is passed as a function whose argument is ignored; its
                    // text comes from SD.AutoComplete for this control, ending with a semicolon
                    // that closes the statement.
                    JQuery.IncludedScript.AddSource(r => new SD.AutoComplete(this).ToString() + ';');
                    JQuery.WriteReadyFunction(this);
                }

                // Every validation setting, including ServerValidate and its empty-value flag,
                // goes into this one registration.
                SD.ValidatingControl(this, this.FieldName, this.Required, this.Pattern, this.Type, this.DefaultText, this.MaxLength, this.ServerValidate, this.ServerValidateIfNullOrEmpty);
            }
        }
        protected sealed override ControlCollection CreateControlCollection()
        {
            return new SimpleControlCollectionWrapper();
        }
        /// <summary>
        /// Fixed values need only the autocomplete and jQuery resources. A lookup function adds the
        /// ajax, data and formatting resources first, since its suggestions are fetched through
        /// ProcessRequestAsync. With no suggestion source, nothing is requested.
        /// </summary>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            if (this.AutoCompleteValues != null || this.GetAutoCompleteValues != null)
            {
                if (this.GetAutoCompleteValues != null)
                {
                    yield return BuiltInResources.AjaxProcessor;
                    yield return BuiltInResources.SimpleData;
                    yield return BuiltInResources.Formatting;
                }

                yield return BuiltInResources.AutoComplete;
                yield return BuiltInResources.JQuery;
            }
        }

        void ISimplePostControl.SetValue(string value) => this.Value = value;
        void ISimplePostControl.ProcessValidPost()
        {
            // The fixed candidate list is copied with ToArray and registered as a startup script
            // under the key AutoCompleteCache, together with this control's UniqueID.
            if (this.AutoCompleteValues != null)
                this.ClientScript.RegisterStartupScript("AutoCompleteCache", SD.AutoCompleteCache(this.UniqueID, this.AutoCompleteValues.ToArray()));
        }
        string ISimplePostControl.Key
        {
            get { return this.Key; }
            set { this.Key = value; }
        }
        ValidationResults ISimpleValidator.Validate()
        {
            // Example: with ServerValidate set and the flag false, an empty Value skips the call
            // and returns Successful, while "abc" is passed on. With the flag true, both values
            // are passed on. Without ServerValidate the result is always Successful.
            if (this.ServerValidate != null && (this.ServerValidateIfNullOrEmpty || !string.IsNullOrEmpty(this.Value)))
                return this.ServerValidate(this.Value);

            return ValidationResults.Successful;
        }
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // The posted text is taken by postDataKey, and a missing field gives null. Returning
            // false means no change event follows.
            this.Value = postCollection[postDataKey];

            return false;
        }
        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // The class is rebuilt from the widget classes and CssClass on each render, with
            // input-validation-error added when IsValid is false. WriteHtml repeats this step, so
            // a change here must be made there too.
            this.Attributes["class"] = "ui-widget ui-widget-content ui-corner-all " + (this.IsValid ? this.CssClass : this.CssClass + " input-validation-error");

            if (this.MaxLength.HasValue)
                this.Attributes["maxlength"] = this.MaxLength.ToString();

            // This path closes the tag with > and writes no datalist. It also skips
            // PostWriteOrRender; only WriteHtml calls it.
            writer.WriteBeginTag("input");
            writer.WriteAttribute("type", "text");

            // value, name, autocomplete and autocorrect come from Initialize, so they appear only
            // if Initialize has run before rendering.
            foreach (string key in this.Attributes)
                writer.WriteAttribute(key, this.Attributes[key], true);

            writer.Write(HtmlTextWriter.TagRightChar);
        }
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.Attributes["class"] = "ui-widget ui-widget-content ui-corner-all " + (this.IsValid ? this.CssClass : this.CssClass + " input-validation-error");

            if (this.MaxLength.HasValue)
                this.Attributes["maxlength"] = this.MaxLength.ToString();

            writer.WriteFullBeginTagStart(); // for <input>
            writer.Write("input");
            writer.WriteAttribute("type", "text");

            foreach (string key in this.Attributes)
                writer.WriteAttribute(key, this.Attributes[key]);

            // A datalist is written only when browser autocomplete is allowed and fixed values
            // exist; the list attribute ties it to the input as ID plus "-datalist". A lookup
            // function alone never produces a datalist.
            if (this.AllowBrowserAutoComplete && this.AutoCompleteValues != null)
            {
                writer.WriteAttribute("list", this.ID + "-datalist");
                writer.Write(HtmlTextWriter.TagRightChar); // end <input>

                writer.WriteBeginTag("datalist"); // <datalist>
                writer.WriteAttribute("id", this.ID + "-datalist");
                writer.Write(HtmlTextWriter.TagRightChar); // end <datalist>

                // Each fixed value becomes an option that carries only a value attribute.
                foreach (var item in this.AutoCompleteValues)
                {
                    writer.WriteBeginTag("option");
                    writer.WriteAttribute("value", item);
                    writer.Write(HtmlTextWriter.TagRightChar);
                }

                writer.WriteEndTag("datalist");

                // PostWriteOrRender runs only for valid input, after the input and any datalist.
                if (this.IsValid)
                    this.PostWriteOrRender(writer);
            }
            else
            {
                writer.Write(HtmlTextWriter.SelfClosingTagEnd);

                if (this.IsValid)
                    this.PostWriteOrRender(writer);
            }
        }

        /// <summary>
        /// Extension point for derived classes, called after the input markup when the value is
        /// valid; does nothing here.
        /// </summary>
        protected virtual void PostWriteOrRender(SlimHtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Answers an autocomplete request by passing eventArgument unchanged to
        /// GetAutoCompleteValues and writing the non-null results as a JSON array. Example: results
        /// a, null and b"c produce ["a","b\"c"].
        /// </summary>
        async Task ISimpleEventProcesser.ProcessRequestAsync(HttpContext context, string eventName, string eventArgument)
        {
            // Without a lookup function nothing is written, and the response body and content type
            // are left untouched.
            if (this.GetAutoCompleteValues == null)
                return;

            var writer = context.Response.Output;
            // A null result list is treated as empty, which writes [].
            var values = await this.GetAutoCompleteValues(eventArgument) ?? Enumerable.Empty<string>();

            context.Response.ContentType = "application/json";
            writer.Write('[');

            // first tracks whether a comma is due, so separators appear only between items.
            bool first = true;
            foreach (var value in values.Where(s => s != null))
            {
                if (!first)
                    writer.Write(',');

                // JavaScriptStringEncode with true adds the surrounding double quotes and escapes
                // the contents, making each item a valid JSON string.
                writer.Write(HttpUtility.JavaScriptStringEncode(value, true));
                first = false;
            }

            writer.Write(']');
        }
    }
}
