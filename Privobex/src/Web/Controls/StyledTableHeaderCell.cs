/*
 * A StyledTableCell subclass whose constructors hand their content to Controls.Add; nothing else
 * differs from the base cell.
 */
namespace Privobex.Web.Controls
{
    public class StyledTableHeaderCell : StyledTableCell
    {
        public StyledTableHeaderCell()
        {
        }
        public StyledTableHeaderCell(params object[] content)
        {
            this.Controls.Add(content);
        }
        public StyledTableHeaderCell(object content)
        {
            this.Controls.Add(content);
        }
    }
}
