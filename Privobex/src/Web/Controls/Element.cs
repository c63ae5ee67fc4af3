/*
 * An HTML element in the simple control model, and a WebForms control as well. Its attributes
 * are a plain name/value list. Render and WriteHtml both run Initialize once and then
 * WriteInnerHtml, whose default writes the whole element: the tag, the attributes and class, the
 * encoded Text, the children and the end tag. Subclasses that write their own markup override
 * WriteInnerHtml or RenderChildren.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using Privobex.IO;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.Web.Controls
{
    public class Element : Control, ISimpleControl, ISimpleControlContainer, ISimpleClientResourceConsumer, IAttributeAccessor
    {
        private readonly string tagName;
        private bool initialized;

        public Element(string tagName) => this.tagName = tagName;

        /// <summary>
        /// Takes the tag from the class name of the SimpleHtml type it derives from, such as a for
        /// A and its subclasses, or else from its own class name, such as div for Div.
        /// </summary>
        protected Element()
        {
            var type = this.GetType();
            while (!TagNames.ContainsKey(type.Name) && type.BaseType != typeof(Element) && type.Namespace != typeof(SimpleHtml.A).Namespace)
                type = type.BaseType;
            this.tagName = TagNames.TryGetValue(type.Name, out var name) ? name : type.Name.ToLowerInvariant();
        }

        private static readonly Dictionary<string, string> TagNames = new Dictionary<string, string>
        {
            ["StyledTable"] = "table",
            ["StyledTableRow"] = "tr",
            ["StyledTableHeaderCell"] = "th",
            ["StyledTableCell"] = "td",
            ["SelectList"] = "select",
            ["SimpleHiddenField"] = "input",
            ["SimpleInput"] = "input"
        };

        private static readonly HashSet<string> VoidTags = new HashSet<string> { "input", "img", "link" };

        public NameValueCollection Attributes { get; } = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public string CssClass { get; set; }
        public string Text { get; set; }
        public string Click
        {
            get { return this.Attributes["onclick"]; }
            set { this.Attributes["onclick"] = value; }
        }
        public string Key { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsEnabled => this.Enabled;
        public bool IsValid { get; set; } = true;
        protected ElementClientScript ClientScript => new ElementClientScript(this);

        public string GetAttribute(string name) => this.Attributes[name];
        public void AddAttribute(string name, string value) => this.Attributes[name] = value;
        public void SetAttribute(string name, string value) => this.Attributes[name] = value;

        public void AddOrRemoveAttribute(string name, bool add)
        {
            if (add)
                this.Attributes[name] = name;
            else
                this.Attributes.Remove(name);
        }

        public virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.EnsureInitialized();
            if (this.Visible)
                this.WriteInnerHtml(writer);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void WriteInnerHtml(SlimHtmlTextWriter writer) => this.WriteElement(writer);

        protected virtual IEnumerable<ClientResource> GetClientResources() => Enumerable.Empty<ClientResource>();

        protected override void Render(HtmlTextWriter writer) => this.WriteHtml(writer as SlimHtmlTextWriter ?? new SlimHtmlTextWriter(writer));

        private void WriteElement(SlimHtmlTextWriter writer)
        {
            writer.WriteBeginTag(this.tagName);
            foreach (string name in this.Attributes)
                writer.WriteAttribute(name, this.Attributes[name]);
            if (!string.IsNullOrEmpty(this.CssClass) && this.Attributes["class"] == null)
                writer.WriteAttribute("class", this.CssClass);
            if (VoidTags.Contains(this.tagName))
            {
                writer.Write(HtmlTextWriter.SelfClosingTagEnd);
                return;
            }

            writer.Write(HtmlTextWriter.TagRightChar);
            if (this.Text != null)
                writer.WriteEncodedText(this.Text);
            this.RenderChildren(writer);
            writer.WriteEndTag(this.tagName);
        }

        protected override void OnPreRender(EventArgs e)
        {
            this.EnsureInitialized();
            base.OnPreRender(e);
        }

        /// <summary>
        /// Initializes the child elements first, since those that render themselves, such as an
        /// input, are written without passing through WriteHtml outside a page's PreRender.
        /// </summary>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            foreach (var child in this.SimpleChildren.OfType<Element>())
                child.EnsureInitialized();
            base.RenderChildren(writer);
        }

        /// <summary>
        /// An attribute added as content, such as Attr.Id("x"), is set on this element.
        /// </summary>
        protected override void AddedControl(Control control, int index)
        {
            if (control is ElementAttribute attribute)
                this.Attributes[attribute.Name] = Convert.ToString(attribute.Value);
            base.AddedControl(control, index);
        }

        private void EnsureInitialized()
        {
            if (!this.initialized)
            {
                this.initialized = true;
                this.Initialize();
            }
        }

        private IEnumerable<ISimpleControl> SimpleChildren => this.HasControls() ? this.Controls.ExpandSimpleControls() : Enumerable.Empty<ISimpleControl>();

        IEnumerable<ClientResource> ISimpleClientResourceConsumer.GetClientResources()
            => this.GetClientResources().Concat(this.SimpleChildren.OfType<ISimpleClientResourceConsumer>().SelectMany(c => c.GetClientResources()));

        IEnumerable<ISimpleControl> ISimpleControlContainer.GetChildControls() => this.SimpleChildren;

        public override string ToString()
        {
            using (var sw = new System.IO.StringWriter())
            {
                this.WriteHtml(new SlimHtmlTextWriter(sw, string.Empty));
                return sw.ToString();
            }
        }
    }

    /// <summary>
    /// Scripts an element registers run in the page's ready function.
    /// </summary>
    public sealed class ElementClientScript
    {
        private readonly Element element;

        public ElementClientScript(Element element) => this.element = element;

        public void RegisterStartupScript(string key, string script)
        {
            JQuery.IncludedScript.AddSource(r => script);
            JQuery.WriteReadyFunction(this.element);
        }
    }

    public class Div : Element
    {
        public string FormFieldName { get; set; }
        public string FormFieldClass { get; set; }
    }

    /// <summary>
    /// An attribute given among an element's content; the element sets it, and it writes nothing.
    /// </summary>
    public sealed class ElementAttribute : Control
    {
        public ElementAttribute(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    /// <summary>
    /// A typed view of a control collection: items of other types are skipped when it is read.
    /// </summary>
    public sealed class ControlCollectionWrapper<T> : IEnumerable<T>
    {
        private readonly ControlCollection controls;

        public ControlCollectionWrapper(ControlCollection controls) => this.controls = controls;

        public int Count => this.controls.OfType<T>().Count();
        public T this[int index] => this.controls.OfType<T>().ElementAt(index);

        public void Add(object item) => this.controls.Add(item);
        public void Add(params object[] items) => this.controls.Add(items);

        public IEnumerator<T> GetEnumerator() => this.controls.OfType<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>
    /// The child list of an input, which holds no children of its own.
    /// </summary>
    public sealed class SimpleControlCollectionWrapper : ControlCollection
    {
        public SimpleControlCollectionWrapper() : base(new Control())
        {
        }
    }

    public static class ControlCollectionExtensions
    {
        /// <summary>
        /// Adds controls, simple controls (hosted), text (encoded) and lists of any of these.
        /// </summary>
        public static void Add(this ControlCollection controls, object item)
        {
            if (item is Control webControl)
            {
                controls.Add(webControl);
                return;
            }
            foreach (var control in SimpleControlCollection.ExpandControls(item))
                controls.Add(control as Control ?? new SimpleControlHost(control));
        }

        public static void Add(this ControlCollection controls, params object[] items)
        {
            foreach (var item in items)
                controls.Add(item);
        }

        public static SlimAttributeList RenderAttributes(this ISimpleControl control, SlimAttributeList attributes)
        {
            if (control is Element element)
            {
                foreach (string name in element.Attributes)
                    attributes.Add(name, element.Attributes[name]);
                if (!string.IsNullOrEmpty(element.CssClass))
                    attributes.AddClass(element.CssClass);
            }

            return attributes;
        }
    }
}

namespace Privobex.IO
{
    /// <summary>
    /// Reads a page's control tree as simple controls, the hosted ones included.
    /// </summary>
    public static class SimpleControlTree
    {
        public static IEnumerable<ISimpleControl> ExpandSimpleControls(this ControlCollection controls)
            => controls.Cast<Control>().Select(c => c is SimpleControlHost host ? host.Control : c as ISimpleControl).Where(c => c != null);
    }
}
