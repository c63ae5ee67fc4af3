/*
 * A lightweight composite that holds simple controls in a SimpleControlCollection instead of a
 * page control tree. It writes its children in order when Visible, collects client resources from
 * each child that consumes them, and exposes its children to containers such as RenderDelegator
 * through GetChildControls.
 */
using System.Collections.Generic;
using System.Web.UI;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A class used to easily create a composite control, without the overhead of having <see cref="ControlCollection"/>.
    /// </summary>
    public class SimpleVirtualCompositeControl : ISimpleControl, ISimpleControlContainer, ISimpleClientResourceConsumer
    {
        /// <summary>
        /// A simple controls collection.
        /// </summary>
        public SimpleControlCollection Controls { get; } = new SimpleControlCollection();
        /// <summary>
        /// Indicates whether a control is displayed without layout.
        /// </summary>
        /// <returns>
        /// true if the control is displayed; otherwise, false. The default is true.
        /// </returns>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Only direct children are asked; a child composite reports its own children through its
        /// own GetClientResources. Visible is not consulted, so hidden content still reports its
        /// resources.
        /// </summary>
        public virtual IEnumerable<ClientResource> GetClientResources()
        {
            foreach (var control in this.Controls)
            {
                var consumer = control as ISimpleClientResourceConsumer;
                if (consumer != null)
                {
                    foreach (var resource in consumer.GetClientResources())
                        yield return resource;
                }
            }
        }

        IEnumerable<ISimpleControl> ISimpleControlContainer.GetChildControls() => this.Controls;

        public virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            // When Visible is false nothing is written, including every child.
            if (this.Visible)
            {
                foreach (var control in this.Controls)
                    control.WriteHtml(writer);
            }
        }

        /// <summary>
        /// Builds the string through the same WriteHtml path, so an override of WriteHtml changes
        /// ToString as well.
        /// </summary>
        public override string ToString()
        {
            using (var sw = new System.IO.StringWriter())
            {
                this.WriteHtml(new SlimHtmlTextWriter(sw, string.Empty));

                return sw.ToString();
            }
        }

        protected virtual void Initialize()
        {
        }
    }
}
