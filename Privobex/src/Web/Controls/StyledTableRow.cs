/*
 * A table row whose children are exposed as cells through a typed wrapper; Cells is null if the
 * child collection is not that wrapper.
 */
using System.Web.UI;

namespace Privobex.Web.Controls
{
    public class StyledTableRow : Element
    {
        public ControlCollectionWrapper<StyledTableCell> Cells
        {
            get { return new ControlCollectionWrapper<StyledTableCell>(base.Controls); }
        }
    }
}
