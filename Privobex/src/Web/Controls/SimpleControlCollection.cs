/*
 * A list of simple controls whose Add overloads accept arbitrary objects. Nested sequences are
 * flattened recursively, existing simple controls are kept, and anything else becomes an encoded
 * text fragment. The other members pass straight through to the inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A collection of controls that implements the <see cref="ISimpleControl"/>.
    /// </summary>
    public sealed class SimpleControlCollection : IList<ISimpleControl>, IReadOnlyList<ISimpleControl>
    {
        private readonly List<ISimpleControl> list = new List<ISimpleControl>();

        public ISimpleControl this[int index]
        {
            get { return list[index]; }
            set { list[index] = value; }
        }
        public int Count
        {
            get { return list.Count; }
        }
        bool ICollection<ISimpleControl>.IsReadOnly
        {
            get { return false; }
        }

        public void Add(ISimpleControl item) => list.Add(item);
        public void Add(IEnumerable<ISimpleControl> items) => list.AddRange(items);
        public void Add(params ISimpleControl[] items) => list.AddRange(items);
        /// <summary>
        /// A single non-control argument arrives here and is expanded, then added through the array
        /// overload.
        /// </summary>
        public void Add(object item) => this.Add(ExpandControls(item).ToArray());
        /// <summary>
        /// Expands all the child <see cref="IEnumerable{T}"/> items in the object array 
        /// and adds them to the <see cref="SimpleControlCollection"/>.
        /// </summary>
        public void Add(params object[] items) => this.Add(items.SelectMany(ExpandControls).ToArray());
        /// <summary>
        /// encoded decides whether the literal is html-encoded when it is written.
        /// </summary>
        public void AddLiteral(string literal, bool encoded) => this.Add(new LiteralHtml { Text = literal, WriteEncoded = encoded });
        public void Clear() => list.Clear();
        public bool Contains(ISimpleControl item) => list.Contains(item);
        public bool Remove(ISimpleControl item) => list.Remove(item);
        public int IndexOf(ISimpleControl item) => list.IndexOf(item);
        public void Insert(int index, ISimpleControl item) => list.Insert(index, item);
        public void RemoveAt(int index) => list.RemoveAt(index);
        public IEnumerator<ISimpleControl> GetEnumerator() => list.GetEnumerator();

        /// <summary>
        /// Sequences of objects are walked depth-first, so adding a, then an array of b and c,
        /// yields a, b, c in order. Anything that isn't a sequence is kept if it is a simple
        /// control; otherwise it becomes an encoded LiteralHtml of Convert.ToString(arg), which for
        /// null is an empty string. A string is not split into characters, because as
        /// IEnumerable&lt;char&gt; it is not an IEnumerable&lt;object&gt;.
        /// </summary>
        internal static IEnumerable<ISimpleControl> ExpandControls(object arg)
        {
            var e = arg as IEnumerable<object>;
            if (e != null)
            {
                foreach (var item in e)
                {
                    foreach (var c in ExpandControls(item))
                        yield return c;
                }
            }
            else
                yield return arg as ISimpleControl ?? new LiteralHtml { Text = Convert.ToString(arg), WriteEncoded = true };
        }

        void ICollection<ISimpleControl>.CopyTo(ISimpleControl[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
