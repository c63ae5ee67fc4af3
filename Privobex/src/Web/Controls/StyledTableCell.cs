/*
 * A table cell whose width and column span are read from and written to its width and colspan
 * attributes; setting null removes the attribute.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls
{
    public class StyledTableCell : Element
    {
        public Unit? Width
        {
            // Each read parses the attribute again, so width "50%" reads back as 50 percent, and a
            // hand-set value that Unit.Parse cannot read throws.
            get { return this.Attributes["width"] == null ? null : (Unit?)Unit.Parse(this.Attributes["width"]); }
            set
            {
                if (value == null)
                    this.Attributes.Remove("width");
                else
                    this.Attributes["width"] = value.ToString();
            }
        }
        public int? ColumnSpan
        {
            // colspan "2" reads as 2, while a non-integer value makes int.Parse throw
            // FormatException.
            get { return this.Attributes["colspan"] == null ? null : (int?)int.Parse(this.Attributes["colspan"]); }
            set
            {
                if (value == null)
                    this.Attributes.Remove("colspan");
                else
                    this.Attributes["colspan"] = value.ToString();
            }
        }
        protected override void Initialize()
        {
        }
    }
}
