/*
 * Writes a stored html fragment to the output, either as given or passed through
 * HtmlHelper.MakeHtmlString when WriteEncoded is set. Page rendering and ToString both go through
 * WriteHtml, so they produce the same text. Implicit conversions let a string or LiteralControl
 * stand wherever a LiteralHtml is expected.
 */
using System.IO;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Represents an html fragment, intended to be rendered in page content.
    /// </summary>
    public sealed class LiteralHtml : Control, ISimpleControl
    {
        public LiteralHtml()
        {
        }

        public LiteralHtml(string text) => this.Text = text;

        /// <summary>
        /// The fragment of html to display.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Determines if the text will be encoded to prevent XSS attacks.
        /// </summary>
        public bool WriteEncoded { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            this.WriteHtml(new SlimHtmlTextWriter(writer));
        }
        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            // Both branches write to InnerWriter rather than through the html writer's own
            // methods, so the fragment goes out exactly as held or as encoded.
            if (this.WriteEncoded)
                writer.InnerWriter.Write(HtmlHelper.MakeHtmlString(this.Text));
            else
                writer.InnerWriter.Write(this.Text);
        }
        public override string ToString()
        {
            using (var sw = new StringWriter())
            {
                this.WriteHtml(new SlimHtmlTextWriter(sw, string.Empty));
                return sw.ToString();
            }
        }
        /// <summary>
        /// The conversions carry only Text, and WriteEncoded is dropped or left false, so a
        /// converted fragment is always unencoded. Converting a null LiteralHtml to LiteralControl
        /// or string throws on value.Text.
        /// </summary>
        public static implicit operator LiteralControl(LiteralHtml value) => new LiteralControl(value.Text);
        public static implicit operator LiteralHtml(LiteralControl value) => new LiteralHtml { Text = value.Text };
        public static implicit operator string(LiteralHtml value) => value?.Text;
        public static implicit operator LiteralHtml(string value) => new LiteralHtml { Text = value };
    }
}
