/*
 * Wraps a simple control as a page control, writing nothing in the page render pass and delegating
 * WriteHtml to the wrapped Control.
 */
using System.Web.UI;

namespace Privobex.Web.Controls
{
    public sealed class SimpleControlHost : Control, ISimpleControl
    {
        public ISimpleControl Control { get; private set; }
        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer) => this.Control.WriteHtml(writer);

        protected override void Render(HtmlTextWriter writer)
        {
        }
    }
}
