/*
 * Scripts and style sheets that controls declare they need. The files themselves are the host's;
 * a resource only names its URL, or holds a short inline script, and the resources it depends on.
 * Two resources with the same key are the same resource, so a page writes each one once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Privobex.Web.ClientResources
{
    public abstract class ClientResource : IEquatable<ClientResource>
    {
        /// <summary>
        /// A null dependency list becomes an empty array, so ScriptManager.Write can loop over
        /// Dependencies without a null check.
        /// </summary>
        protected ClientResource(string key, ClientResource[] dependencies)
        {
            this.Key = key;
            this.Dependencies = dependencies ?? new ClientResource[0];
        }

        public string Key { get; }
        public IReadOnlyList<ClientResource> Dependencies { get; }

        public abstract void WriteHtml(TextWriter writer);

        /// <summary>
        /// Equal means the same runtime type and Key, so a Script and a JavascriptResource with one
        /// URL are distinct and both written, while two JavascriptResource objects for one URL
        /// count as one.
        /// </summary>
        public bool Equals(ClientResource other) => other != null && other.GetType() == this.GetType() && other.Key == this.Key;
        public override bool Equals(object obj) => this.Equals(obj as ClientResource);
        /// <summary>
        /// Hashing only the Key agrees with Equals, because equal resources always share a Key.
        /// </summary>
        public override int GetHashCode() => this.Key.GetHashCode();
    }

    public class JavascriptResource : ClientResource
    {
        public JavascriptResource(string url, params ClientResource[] dependencies) : base(url, dependencies)
        {
        }

        /// <summary>
        /// The Key is the URL, attribute-encoded into src.
        /// </summary>
        public override void WriteHtml(TextWriter writer)
            => writer.Write("<script type=\"text/javascript\" src=\"" + HttpUtility.HtmlAttributeEncode(this.Key) + "\"></script>");
    }

    public class StylesheetResource : ClientResource
    {
        public StylesheetResource(string url, params ClientResource[] dependencies) : base(url, dependencies)
        {
        }

        public override void WriteHtml(TextWriter writer)
            => writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(this.Key) + "\" />");
    }

    public sealed class Script : JavascriptResource
    {
        public Script(string url) : base(url)
        {
        }
    }

    public sealed class StyleSheet : StylesheetResource
    {
        public StyleSheet(string url) : base(url)
        {
        }
    }

    /// <summary>
    /// A function run once the page has loaded.
    /// </summary>
    public sealed class LoadInitScript : ClientResource
    {
        /// <summary>
        /// Here the Key is a function expression written raw into $(...): "init" gives &lt;script
        /// type="text/javascript"&gt;$(init);&lt;/script&gt;; jQuery is a dependency, so it is
        /// written first.
        /// </summary>
        public LoadInitScript(string function) : base(function, new ClientResource[] { BuiltInResources.JQuery })
        {
        }

        public override void WriteHtml(TextWriter writer) => writer.Write("<script type=\"text/javascript\">$(" + this.Key + ");</script>");
    }

    public static class PrivobexLibCR
    {
        public static readonly ClientResource jquery = new JavascriptResource("/Resources/jQuery/jquery.min.js");
        public static readonly ClientResource jqui_core = new JavascriptResource("/Resources/jQuery/jquery-ui.min.js", jquery);
        public static readonly ClientResource select2 = new JavascriptResource("/Resources/select2/select2.min.js", jquery, new StylesheetResource("/Resources/select2/select2.min.css"));
    }

    public static class BuiltInResources
    {
        public static ClientResource JQuery => PrivobexLibCR.jquery;
        /// <summary>
        /// Each read builds a new object, but equality by type and Key still lets a page write it
        /// only once.
        /// </summary>
        public static ClientResource AjaxProcessor => new JavascriptResource("/Resources/AjaxProcessor.js", JQuery);
        public static ClientResource SimpleData => new JavascriptResource("/Resources/SimpleData.js", JQuery);
        public static ClientResource Formatting => new JavascriptResource("/Resources/Formatting.js");
        public static ClientResource AutoComplete => new JavascriptResource("/Resources/jQuery/AutoComplete.js", PrivobexLibCR.jqui_core);
        public static ClientResource TooltipsterJQuery => new JavascriptResource("/Resources/jQuery/tooltipster.min.js", JQuery, new StylesheetResource("/Resources/jQuery/tooltipster.css"));
    }

    /// <summary>
    /// The host's script that binds the validating controls on a page.
    /// </summary>
    public static class PageComponent
    {
        public static ClientResource Instance { get; } = new JavascriptResource("/Resources/PageComponent.js", BuiltInResources.JQuery);
    }

    /// <summary>
    /// The resources of the page being rendered, each written once, after its dependencies.
    /// </summary>
    public sealed class ScriptManager
    {
        /// <summary>
        /// Used only without an HttpContext: one manager per thread, never reset, so its written
        /// set lasts across every later use on that thread.
        /// </summary>
        [ThreadStatic]
        private static ScriptManager threadActive;
        private readonly List<ClientResource> registered = new List<ClientResource>();
        private readonly HashSet<ClientResource> written = new HashSet<ClientResource>();

        public static ScriptManager Active
        {
            get
            {
                // During a request the manager is kept in HttpContext.Items under its own type,
                // giving one manager per request.
                var items = HttpContext.Current?.Items;
                if (items == null)
                    return threadActive ?? (threadActive = new ScriptManager());
                return (ScriptManager)(items[typeof(ScriptManager)] ?? (items[typeof(ScriptManager)] = new ScriptManager()));
            }
        }

        internal IncludedScriptResource IncludedScript { get; set; }

        /// <summary>
        /// Duplicates are kept here and are dropped only when written.
        /// </summary>
        public void Register(IEnumerable<ClientResource> resources) => this.registered.AddRange(resources);

        public void WriteHtml(TextWriter writer)
        {
            // A copy is looped over, so resources registered while writing are not written in this
            // pass.
            foreach (var resource in this.registered.ToList())
                this.Write(resource, writer);
        }

        /// <summary>
        /// Depth-first: the resource is marked written before its dependencies, so a cycle stops
        /// instead of recursing without end. Writing select2 first writes the jQuery script, then
        /// the select2 stylesheet, then select2 itself; a later AutoComplete writes only jQuery UI
        /// and itself, since jQuery is already written.
        /// </summary>
        internal void Write(ClientResource resource, TextWriter writer)
        {
            if (!this.written.Add(resource))
                return;
            foreach (var dependency in resource.Dependencies)
                this.Write(dependency, writer);
            resource.WriteHtml(writer);
        }
    }
}
