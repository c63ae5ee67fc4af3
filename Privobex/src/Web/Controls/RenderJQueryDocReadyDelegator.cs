/*
 * A delegator that emits the jQuery document-ready function through JQuery.WriteDocReadyFunction
 * when WriteHtml is called, and renders nothing in the normal pass.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RenderJQueryDocReadyDelegator : RenderDelegator
    {
        public override IEnumerable<ClientResource> GetClientResources()
        {
            // The jQuery script is listed first, ahead of every resource gathered from the
            // siblings.
            yield return JQuery.IncludedScript;

            foreach (var resource in base.GetClientResources())
                yield return resource;
        }

        protected override void Render(HtmlTextWriter writer)
        {
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            JQuery.WriteDocReadyFunction(writer);
        }
    }
}
