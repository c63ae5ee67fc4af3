/*
 * A delegator whose WriteHtml output is whatever the active ScriptManager writes, while its normal
 * render pass writes nothing.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RenderClientScriptDelegator : RenderDelegator
    {
        protected override void Render(HtmlTextWriter writer)
        {
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            ScriptManager.Active.WriteHtml(writer);
        }
    }
}
