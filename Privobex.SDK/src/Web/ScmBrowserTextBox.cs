/*
 * Text box for choosing a source-control path. After its normal rendering it writes an inline
 * script calling ScmBrowserTextBox.Initialize with its client ID and an optional provider ID and
 * bound-element ID. It appends its own script resource, which depends on the tree library, to the
 * base resources.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.Web
{
    public sealed class ScmBrowserTextBox : ValidatingTextBox, IMandatoryClientIdPolicyContainer
    {
        public int? SourceControlProviderId { get; set; }
        /// <summary>
        /// Unlike FileBrowserTextBox, this has no default, so bindToElementId is left out unless it
        /// is set.
        /// </summary>
        public string BindToControlId { get; set; }

        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public override IEnumerable<ClientResource> GetClientResources()
        {
            return base.GetClientResources().Concat(new[]
            {
                ControlResources.ScmBrowserTextBox
            });
        }

        protected override void PostRender(SlimHtmlTextWriter writer)
        {
            base.PostRender(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("ScmBrowserTextBox.Initialize({");
            // Optional entries end with a comma and elementId comes last. For example, provider 3
            // with no bound element renders {providerId: '3',elementId: '…'}.
            if (this.SourceControlProviderId.HasValue)
                writer.Write($"providerId: '{this.SourceControlProviderId}',");
            if (!string.IsNullOrEmpty(this.BindToControlId))
                writer.Write($"bindToElementId: '{this.BindToControlId}',");
            writer.Write($"elementId: '{this.ClientID}'");
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
