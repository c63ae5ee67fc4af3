/*
 * Defines the client resources for the path-browsing text boxes. Both text-box scripts depend on
 * the tree resource, which itself depends on jqui_core and the tree stylesheet, so requesting one
 * text box brings in its whole chain. Each property builds new resource objects on every read.
 */
using Privobex.Web.ClientResources;
using static Privobex.Web.ClientResources.PrivobexLibCR;

namespace Privobex.Web
{
    internal static class ControlResources
    {
        public static ClientResource JSTree => new JavascriptResource("/Resources/jstree-3.3.1/jstree.min.js", jqui_core, new StylesheetResource("/Resources/jstree-3.3.1/themes/default/style.min.css"));
        public static ClientResource ScmBrowserTextBox => new JavascriptResource("/Resources/jQuery/ScmBrowserTextBox.js", JSTree);
        public static ClientResource FileBrowserTextBox => new JavascriptResource("/Resources/jQuery/FileBrowserTextBox.js", JSTree);
    }
}
