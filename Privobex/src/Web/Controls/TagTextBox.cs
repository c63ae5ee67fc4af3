/*
 * A tag editor rendered as a hidden textarea. Its data attributes give the client script the
 * selected tags, the remaining available tags, whether new tags may be created, and a width.
 * Selected tags live in SelectedTagCollection, which rejects empty, duplicate or
 * delimiter-containing tags. The style sheet and scripts from GetClientResources supply the
 * client-side behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    public class TagTextBox : SimpleInput
    {
        public TagTextBox()
        {
        }
        public TagTextBox(IEnumerable<string> tags)
        {
            this.Tags = tags;
        }
        public TagTextBox(IEnumerable<string> tags, IEnumerable<string> selectedTags)
            : this(tags)
        {
            // AddRange drops tags that Add rejects, and a null selectedTags throws when
            // enumerated.
            this.SelectedTags.AddRange(selectedTags);
        }

        public bool AllowTagCreation { get; set; }
        public IEnumerable<string> Tags { get; set; }
        public Unit Width { get; set; }

        public SelectedTagCollection SelectedTags { get; }
            = new SelectedTagCollection();

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return new StyleSheet("%WebResource<TagTextBox.css>%");
            yield return new Script("%WebResource<TagTextBox.js>%");
            yield return new LoadInitScript("function() { %WebResourceScript{TagTextBox.Create}% }");
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // Unit.Empty formats as an empty string, so an unset Width falls back to 187px.
            string width = this.Width.ToString();
            if (string.IsNullOrEmpty(width))
                width = "187px";

            using (writer.Tag(SlimHtmlTag.Textarea, a => 
                this.RenderAttributes(a)
                .AddClass("html-element")
                .Condition("hidden", true)
            ))
            {
                writer.WriteAttribute("data-selected", MiscExtensions.JsonEncode(this.SelectedTags));
                // Available tags exclude the selected ones, and a null Tags counts as empty; Tags
                // a, b, c with b selected gives a and c.
                writer.WriteAttribute("data-available", MiscExtensions.JsonEncode(from tag in this.Tags ?? Enumerable.Empty<string>() where !this.SelectedTags.Contains(tag) select tag));
                // bool.ToString gives "True" or "False", and lowering makes it "true" or "false".
                writer.WriteAttribute("data-allowcreate", this.AllowTagCreation.ToString().ToLower());
                writer.WriteAttribute("data-width", width);
            }
        }
        protected override void Render(HtmlTextWriter writer)
        {
            this.WriteHtml(new SlimHtmlTextWriter(writer));
        }

        /// <summary>
        /// Keeps insertion order. Contains and Remove use ordinal, case-sensitive string equality,
        /// so "Tag" and "tag" are distinct tags.
        /// </summary>
        public sealed class SelectedTagCollection : ICollection<string>
        {
            private readonly List<string> tags = new List<string>();

            /// <summary>
            /// Returns false and leaves the list unchanged for null or empty tags, tags containing
            /// a comma, semicolon or apostrophe, and tags already present; "a;b" is refused whole
            /// rather than split.
            /// </summary>
            public bool Add(string tag)
            {
                if (string.IsNullOrEmpty(tag))
                    return false;
                if (Regex.IsMatch(tag, @"[,;']"))
                    return false;
                if (this.Contains(tag))
                    return false;

                this.tags.Add(tag);
                return true;
            }
            public void AddRange(IEnumerable<string> tags)
            {
                foreach (var t in tags)
                    this.Add(t);
            }
            public void Clear()
            {
                this.tags.Clear();
            }
            public bool Contains(string tag)
            {
                return this.tags.Contains(tag);
            }
            public bool Remove(string tag)
            {
                return this.tags.Remove(tag);
            }
            public int Count
            {
                get { return this.tags.Count; }
            }

            /// <summary>
            /// The explicit ICollection Add discards the result, so a rejected tag is dropped
            /// silently.
            /// </summary>
            void ICollection<string>.Add(string item)
            {
                this.Add(item);
            }
            void ICollection<string>.CopyTo(string[] array, int arrayIndex)
            {
                this.tags.CopyTo(array, arrayIndex);
            }
            IEnumerator<string> IEnumerable<string>.GetEnumerator()
            {
                return this.tags.GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.tags.GetEnumerator();
            }
            bool ICollection<string>.IsReadOnly
            {
                get { return false; }
            }
        }
    }
}
