/*
 * Edits a path argument in a text box that the host's file browser script opens on, named by the
 * BrowsablePath attribute on the property.
 */
using System.Reflection;
using Privobex.Web.Controls;

namespace Privobex.Web.Plans.ArgumentEditors
{
    public sealed class BrowsablePathEditor : OperationArgumentEditor
    {
        internal BrowsablePathEditor(in ArgumentInfo argInfo)
            : base(argInfo)
        {
        }

        protected override ISimpleControl BuildEditorHtml()
        {
            var input = (Element)base.BuildEditorHtml();
            input.Attributes["data-path-browser"] = this.Property.GetCustomAttribute<BrowsablePathAttribute>().PathBrowserType.FullName;
            return input;
        }
    }
}
