/*
 * A delegator whose WriteHtml registers the client resources of the controls beside it with the
 * active ScriptManager and writes those not yet written, while its normal render pass writes nothing.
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
            ScriptManager.Active.Register(this.GetClientResources());
            ScriptManager.Active.WriteHtml(writer);
        }
    }
}
