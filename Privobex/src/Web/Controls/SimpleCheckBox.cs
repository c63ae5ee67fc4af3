/*
 * A standard checkbox that also takes part in the simple post pipeline. A posted string is parsed
 * as a boolean, and a valid post triggers a jQuery postback when AutoPostBack is on.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Behaves like a <see cref="CheckBox"/>.
    /// </summary>
    public sealed class SimpleCheckBox : CheckBox, ISimplePostControl, ISimpleControl
    {
        string ISimplePostControl.Key { get; set; }
        bool ISimplePostControl.IsParticipatingInPost
        {
            get { return true; }
        }
        void ISimplePostControl.ProcessValidPost()
        {
            if (this.AutoPostBack)
            {
                JQuery.PostBack(this);
            }
        }
        /// <summary>
        /// A null parse result, such as from text that can't be read as a boolean, leaves the box
        /// unchecked.
        /// </summary>
        void ISimplePostControl.SetValue(string value) => this.Checked = Utils.Boolean.TryParse(value) ?? false;

        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer) => this.Render(writer);
    }
}
