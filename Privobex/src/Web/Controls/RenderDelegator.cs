/*
 * Base for controls that write nothing in the normal page render and produce their markup only
 * through WriteHtml. They gather client resources from their sibling controls, found through the
 * parent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;
using Privobex.IO;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Causes a panel to be rendered at the end of the form.
    /// </summary>
    [Undisclosed]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RenderDelegator : Control, ISimpleControl
    {
        public virtual IEnumerable<ClientResource> GetClientResources()
        {
            // A parent that is a simple container supplies its child list; any other parent
            // supplies its Controls expanded by ExpandSimpleControls. Delegators are skipped in
            // both branches, so one delegator never collects another's resources or its own. The
            // second branch needs a parent, because it reads Parent.Controls as soon as the query
            // is built.
            var container = this.Parent as ISimpleControlContainer;

            if (container != null)
            {
                return from c in container.GetChildControls()
                       where !(c is RenderDelegator)
                       let consumer = c as ISimpleClientResourceConsumer
                       where consumer != null
                       from r in consumer.GetClientResources()
                       select r;
            }
            else
            {
                return from control in this.Parent.Controls.ExpandSimpleControls()
                       where !(control is RenderDelegator)
                       let consumer = control as ISimpleClientResourceConsumer
                       where consumer != null
                       from r in consumer.GetClientResources()
                       select r;
            }
        }
        protected override void Render(HtmlTextWriter writer)
        {
            
        }
        /// <summary>
        /// Writes nothing here; subclasses supply the markup.
        /// </summary>
        public virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            
        }
    }
}
