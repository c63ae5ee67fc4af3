/*
 * The HTML writer of the simple control model. It is an HtmlTextWriter, so WebForms controls can
 * render through it, and it can wrap another HtmlTextWriter or any TextWriter with the tab string
 * given, an empty one writing no indentation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    public class SlimHtmlTextWriter : HtmlTextWriter
    {
        public SlimHtmlTextWriter(TextWriter writer)
            : this(writer, DefaultTabString)
        {
        }

        public SlimHtmlTextWriter(TextWriter writer, string tabString)
            : base(writer is HtmlTextWriter html ? html.InnerWriter : writer, tabString)
        {
        }

        /// <summary>
        /// Writes the opening bracket of a tag whose name the caller writes next.
        /// </summary>
        public void WriteFullBeginTagStart() => this.Write(TagLeftChar);

        public void WriteStartTag(string tagName) => this.WriteBeginTag(tagName);

        /// <summary>
        /// Writes the start of a tag and leaves it open, so attributes can follow; the caller closes
        /// it with '>'.
        /// </summary>
        public new void WriteFullBeginTag(string tagName) => this.WriteBeginTag(tagName);

        /// <summary>
        /// Writes the attribute encoded, or nothing when the value is null.
        /// </summary>
        public new void WriteAttribute(string name, string value)
        {
            if (value != null)
                base.WriteAttribute(name, value, true);
        }

        /// <summary>
        /// Writes the attribute unless its value equals the default, such as a maxlength of 0.
        /// </summary>
        public void WriteAttribute(string name, object value, string defaultValue)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (text != defaultValue)
                this.WriteAttribute(name, text);
        }

        /// <summary>
        /// Writes name="true" when the flag is set, and nothing otherwise.
        /// </summary>
        public void WriteAttribute(string name, bool value)
        {
            if (value)
                this.WriteAttribute(name, "true");
        }

        public void Write(string name, string value, bool condition)
        {
            if (condition)
                this.WriteAttribute(name, value);
        }

        /// <summary>
        /// Opens the tag with the attributes the builder gives; the caller may write more attributes
        /// before disposing the result, which closes the tag and writes its end tag.
        /// </summary>
        public IDisposable Tag(SlimHtmlTag tag, Func<SlimAttributeList, SlimAttributeList> attributes)
        {
            var name = tag.ToString().ToLowerInvariant();
            this.WriteBeginTag(name);
            foreach (var attribute in attributes(new SlimAttributeList()))
                this.WriteAttribute(attribute.Key, attribute.Value);
            return new EndTag(this, name);
        }

        private sealed class EndTag : IDisposable
        {
            private readonly SlimHtmlTextWriter writer;
            private readonly string name;

            public EndTag(SlimHtmlTextWriter writer, string name) => (this.writer, this.name) = (writer, name);

            public void Dispose()
            {
                this.writer.Write(TagRightChar);
                this.writer.WriteEndTag(this.name);
            }
        }

        /// <summary>
        /// Steps the indentation back out after a container has indented its children.
        /// </summary>
        public void AutoIndentOuter()
        {
            if (this.Indent > 0)
                this.Indent--;
            this.WriteLine();
        }
    }

    public enum SlimHtmlTag
    {
        Textarea
    }

    /// <summary>
    /// Attributes gathered for SlimHtmlTextWriter.Tag; classes are joined with spaces.
    /// </summary>
    public sealed class SlimAttributeList : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
        private readonly List<string> classes = new List<string>();

        public SlimAttributeList Add(string name, string value)
        {
            if (string.Equals(name, "class", StringComparison.OrdinalIgnoreCase))
                return this.AddClass(value);
            this.attributes.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public SlimAttributeList AddClass(string cssClass)
        {
            if (!string.IsNullOrEmpty(cssClass))
                this.classes.Add(cssClass);
            return this;
        }

        /// <summary>
        /// Adds the attribute as name="name" when the condition holds, as for hidden or disabled.
        /// </summary>
        public SlimAttributeList Condition(string name, bool condition) => condition ? this.Add(name, name) : this;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            var all = this.classes.Count == 0 ? this.attributes : this.attributes.Concat(new[] { new KeyValuePair<string, string>("class", string.Join(" ", this.classes)) });
            return all.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
