/*
 * A table element whose rows are its child controls, exposed as StyledTableRow through a typed
 * wrapper. It defaults cellspacing to 0, puts the styled_table class ahead of CssClass, and raises
 * the writer's indent around its rows.
 */
using System.Web.UI;

namespace Privobex.Web.Controls
{
    public class StyledTable : Element
    {
        public ControlCollectionWrapper<StyledTableRow> Rows
        {
            get 
            {
                // Null when the base child collection is not a row wrapper.
                return new ControlCollectionWrapper<StyledTableRow>(base.Controls);
            }
        }
        protected override void Initialize()
        {
            // A cellspacing that was already set, whatever its value, is kept.
            if (this.Attributes["cellspacing"] == null)
                this.Attributes["cellspacing"] = "0";
        }
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            writer.WriteBeginTag("table");
            foreach (string name in this.Attributes)
                writer.WriteAttribute(name, this.Attributes[name]);
            writer.WriteAttribute("class", "styled_table " + this.CssClass);

            writer.Write(HtmlTextWriter.TagRightChar);
            // The indent is raised after the opening tag; RenderChildren calls AutoIndentOuter on
            // the same writer once the rows are written.
            writer.Indent++;
            writer.WriteLine();
            this.RenderChildren(writer);
            writer.WriteEndTag("table");
        }

        protected override void RenderChildren(HtmlTextWriter writer)
        {
            base.RenderChildren(writer);

            var slimWriter = writer as SlimHtmlTextWriter;
            if (slimWriter != null)
                slimWriter.AutoIndentOuter();
        }
    }
}
