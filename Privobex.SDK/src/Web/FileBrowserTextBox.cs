/*
 * Text box that, after its normal rendering, writes an inline script calling
 * FileBrowserTextBox.Initialize with its client ID and optional server, bound-element and
 * include-files options. It appends its own script resource to the base resources, and that
 * resource pulls in the tree library the initializer needs.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.Web
{
    public sealed class FileBrowserTextBox : ValidatingTextBox, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// Has a fixed default element ID; setting this to null or empty leaves bindToElementId out
        /// of the script.
        /// </summary>
        public string BindToControlId { get; set; } = "bm-action-server-id";
        public int? ServerId { get; set; }
        public bool IncludeFiles { get; set; }

        /// <summary>
        /// The script finds the element by ClientID, so the control reports that an ID is required.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public override IEnumerable<ClientResource> GetClientResources()
        {
            return base.GetClientResources().Concat(new[]
            {
                ControlResources.FileBrowserTextBox
            });
        }

        protected override void PostRender(SlimHtmlTextWriter writer)
        {
            base.PostRender(writer);

            writer.Write("<script type=\"text/javascript\">");
            // Each optional entry ends with a comma and elementId is always written last, so every
            // combination gives a valid object literal. For example, ServerId 5 with IncludeFiles
            // gives {serverId: '5',bindToElementId: 'bm-action-server-id',includeFiles:
            // true,elementId: '…'}.
            writer.Write("FileBrowserTextBox.Initialize({");
            if (this.ServerId.HasValue)
                writer.Write($"serverId: '{this.ServerId}',");
            if (!string.IsNullOrEmpty(this.BindToControlId))
                writer.Write($"bindToElementId: '{this.BindToControlId}',");
            if (this.IncludeFiles)
                writer.Write($"includeFiles: true,");
            writer.Write($"elementId: '{this.ClientID}'");
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
