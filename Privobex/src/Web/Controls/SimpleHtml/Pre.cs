/*
 * A pre element whose WriteHtml override only calls the base.
 */
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public class Pre : Element
    {
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);
        }
    }
}
