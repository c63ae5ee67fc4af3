/*
 * Lays out one form field as a container div holding a label, then a field div with the content
 * controls, then optional help text. The container's id is FormFieldName or else UniqueID, and its
 * classes are CssClass or form_line, each suffixed with __container. Help text adds a
 * ttHasHelpLine class and a help-block element among the children.
 */
using System.Collections.Generic;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;
using System.Web.UI;
using System;
using System.Linq;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Created and intended for usage with the Slim node.
    /// </summary>
    public sealed class SlimFormField : Div
    {
        public SlimFormField(LiteralHtml label)
        {
            this.Label = label;
        }
        public SlimFormField(LiteralHtml label, object content)
        {
            this.Label = label;
            this.Controls.Add(content);
        }
        public SlimFormField(LiteralHtml label, params object[] content)
        {
            this.Label = label;
            this.Controls.Add(content);
        }

        public LiteralHtml Label { get; }
        public LiteralHtml HelpText
        {
            get { return (LiteralHtml)this.ViewState["HelpText"]; }
            set { this.ViewState["HelpText"] = value; }
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return BuiltInResources.TooltipsterJQuery;
        }
        /// <summary>
        /// When help text is present, a help-block div is appended as the last child before the
        /// children are written, and removed after them.
        /// </summary>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            var helpText = this.HelpText;
            var helpBlock = new LiteralHtml { Text = "<div class=\"help-block\"></div>", WriteEncoded = false };
            if (!HtmlHelper.IsNullOrWhiteSpace(helpText))
            {
                this.Controls.Add(helpBlock);
            }

            base.RenderChildren(writer);
            this.Controls.Remove(helpBlock);
        }
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            // FormFieldName is used when set, else UniqueID. Example: UniqueID "f1" gives
            // container id f1 and field id f1__field.
            var name = Utility.Coalesce(this.FormFieldName, this.UniqueID);

            var helpText = this.HelpText;

            var cssClass = Utility.Coalesce(this.CssClass, "form_line");
            if (!string.IsNullOrEmpty(helpText))
                cssClass += " ttHasHelpLine";

            writer.WriteFullBeginTag("div");
            writer.WriteAttribute("id", name);
            // Example: "form_line ttHasHelpLine" becomes "form_line__container
            // ttHasHelpLine__container".
            cssClass = string.Join(" ", cssClass.Split(' ').Select(s => s + "__container"));
            writer.WriteAttribute("class", cssClass);
            writer.Write(HtmlTextWriter.TagRightChar);

            this.Label.WriteHtml(writer);

            writer.WriteFullBeginTag("div");
            writer.WriteAttribute("class", this.FormFieldClass);
            writer.WriteAttribute("id", name + "__field");
            writer.Write(HtmlTextWriter.TagRightChar);

            // The children, including any help-block added in RenderChildren, sit inside the field
            // div; the help text itself is written after that div closes.
            this.RenderChildren(writer);

            writer.WriteEndTag("div");

            if (!HtmlHelper.IsNullOrWhiteSpace(helpText))
            {
                helpText.WriteHtml(writer);
            }

            writer.WriteEndTag("div");
        }
    }
}
