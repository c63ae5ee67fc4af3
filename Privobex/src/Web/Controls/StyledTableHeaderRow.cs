/*
 * A StyledTableRow subclass whose constructors pass their content straight to Cells.Add; nothing
 * else differs from the base row.
 */
using System.Web.UI;

namespace Privobex.Web.Controls
{
    public class StyledTableHeaderRow : StyledTableRow
    {
        public StyledTableHeaderRow()
        {
        }
        public StyledTableHeaderRow(params object[] content)
        {
            this.Cells.Add(content);
        }
        public StyledTableHeaderRow(object content)
        {
            this.Cells.Add(content);
        }
    }
}
