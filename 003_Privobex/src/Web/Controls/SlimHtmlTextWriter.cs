/*
 * The HTML writer of the simple control model. It is an HtmlTextWriter, so WebForms controls can
 * render through it, and it can wrap another HtmlTextWriter or any TextWriter with the tab string
 * given, an empty one writing no indentation.
 */
using System.IO;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    public class SlimHtmlTextWriter : HtmlTextWriter
    {
        public SlimHtmlTextWriter(TextWriter writer)
            : this(writer, DefaultTabString)
        {
        }

        public SlimHtmlTextWriter(TextWriter writer, string tabString)
            : base(writer is HtmlTextWriter html ? html.InnerWriter : writer, tabString)
        {
        }

        /// <summary>
        /// Writes the opening bracket of a tag whose name the caller writes next.
        /// </summary>
        public void WriteFullBeginTagStart() => this.Write(TagLeftChar);

        public void WriteStartTag(string tagName) => this.WriteBeginTag(tagName);

        /// <summary>
        /// Steps the indentation back out after a container has indented its children.
        /// </summary>
        public void AutoIndentOuter()
        {
            if (this.Indent > 0)
                this.Indent--;
            this.WriteLine();
        }
    }
}
