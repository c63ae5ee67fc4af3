/*
 * Wraps a simple control as a page control: the page render pass and WriteHtml both write the
 * wrapped Control.
 */
using System.Web.UI;

namespace Privobex.Web.Controls
{
    public sealed class SimpleControlHost : Control, ISimpleControl
    {
        public SimpleControlHost(ISimpleControl control) => this.Control = control;

        public ISimpleControl Control { get; private set; }
        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer) => this.Control.WriteHtml(writer);

        protected override void Render(HtmlTextWriter writer)
        {
            this.Control.WriteHtml(writer as SlimHtmlTextWriter ?? new SlimHtmlTextWriter(writer));
        }
    }
}
