/*
 * Inline script the controls hand to the page: one jQuery ready function per page gathered from
 * the controls' sources, post-back on change, and the data attributes and calls that the host's
 * validation and autocomplete scripts read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.Web.Controls;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// The page's ready function: every source added is run once the page has loaded.
    /// </summary>
    public sealed class IncludedScriptResource : ClientResource
    {
        private readonly List<Func<ClientResource, string>> sources = new List<Func<ClientResource, string>>();

        public IncludedScriptResource() : base("IncludedScript", new[] { BuiltInResources.JQuery })
        {
        }

        public void AddSource(Func<ClientResource, string> source) => this.sources.Add(source);

        public override void WriteHtml(TextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">$(function(){");
            foreach (var source in this.sources)
                writer.Write(source(this));
            writer.Write("});</script>");
        }
    }

    public static class JQuery
    {
        public static IncludedScriptResource IncludedScript
        {
            get
            {
                var manager = ScriptManager.Active;
                return manager.IncludedScript ?? (manager.IncludedScript = new IncludedScriptResource());
            }
        }

        /// <summary>
        /// Makes sure the page writes its ready function, which now holds the control's script.
        /// </summary>
        public static void WriteReadyFunction(Control control) => ScriptManager.Active.Register(new ClientResource[] { IncludedScript });

        public static void WriteDocReadyFunction(TextWriter writer) => ScriptManager.Active.Write(IncludedScript, writer);

        public static void PostBack(Control control)
        {
            var postBack = control.Page?.ClientScript.GetPostBackEventReference(control, string.Empty) ?? "__doPostBack('" + control.UniqueID + "','')";
            IncludedScript.AddSource(r => "$('#" + control.ClientID + "').change(function(){" + postBack + ";});");
            WriteReadyFunction(control);
        }
    }

    public static class SD
    {
        /// <summary>
        /// Puts the validation rules on the input as the data attributes the host's script checks.
        /// </summary>
        public static void ValidatingControl(Element control, string fieldName, bool required, string pattern, ValidationType type = ValidationType.None, string defaultText = null, int? maxLength = null, Func<string, ValidationResults> serverValidate = null, bool serverValidateIfNullOrEmpty = false)
        {
            control.Attributes["data-field"] = fieldName;
            if (required)
                control.Attributes["val-req"] = "true";
            if (!string.IsNullOrEmpty(pattern))
                control.Attributes["val-expr"] = pattern;
            if (type != ValidationType.None)
                control.Attributes["val-type"] = type.ToString();
            if (!string.IsNullOrEmpty(defaultText))
                control.Attributes["placeholder"] = defaultText;
            if (serverValidate != null)
                control.Attributes["val-server"] = serverValidateIfNullOrEmpty ? "always" : "true";
        }

        public static string AutoCompleteCache(string uniqueId, string[] values)
            => "window.AutoCompleteCache=window.AutoCompleteCache||{};window.AutoCompleteCache['" + HttpUtility.JavaScriptStringEncode(uniqueId) + "']=" + MiscExtensions.JsonEncode(values) + ";";

        public sealed class AutoComplete
        {
            private readonly SimpleInput input;

            public AutoComplete(SimpleInput input) => this.input = input;

            public override string ToString()
                => "$('#" + this.input.ClientID + "').autocomplete({source:" + (this.input.AutoCompleteValues != null ? MiscExtensions.JsonEncode(this.input.AutoCompleteValues.ToArray()) : "'" + this.input.UniqueID + "'") + "})";
        }
    }
}
