/*
 * Turns objects into persisted text and back by reflecting over properties marked [Persistent].
 * One path writes an "Object" XML element carrying the type and assembly names, with each property
 * either as converter text or as a nested element. It reads that element back by resolving the
 * type and creating it through Activator. Another path wraps SlimBinaryFormatter output in
 * base-64, string arrays are packed as a deflated, base-64 count-and-strings stream, and
 * MungedPersistedObject exposes the same XML as a dynamic object that converts back through the
 * XML reader. GetPersistentProperties supplies the property list to both the XML path and
 * SlimBinaryFormatter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using Privobex.Web;

namespace Privobex.Serialization
{
    public static partial class Persistence
    {
        public static PersistenceEncryptionMode EncryptionMode { get; private set; }
        public static void SetEncryptionMode(PersistenceEncryptionMode mode, byte[] key)
        {
            EncryptionMode = mode;
        }

        /// <summary>
        /// Returns public instance properties carrying [Persistent]. With inspectInterfaces, a
        /// property also qualifies when an implemented interface declares a [Persistent] property
        /// of the same name; the match is by name only, so property types are not compared.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPersistentProperties(Type type, bool inspectInterfaces)
        {
            // Interface attributes are gathered separately because attributes placed on an
            // interface property are not found on the implementing class's property.
            var interfaceProperties = new HashSet<string>(
                inspectInterfaces
                    ? type.GetInterfaces()
                        .SelectMany(i => i.GetProperties())
                        .Where(p => p.GetCustomAttributes(typeof(PersistentAttribute), true).Length > 0)
                        .Select(p => p.Name)
                    : Enumerable.Empty<string>()
            );

            return from property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                  where property.GetCustomAttributes(typeof(PersistentAttribute), true).Length > 0
                     || (inspectInterfaces && interfaceProperties.Contains(property.Name))
                  select property;
        }

        /// <summary>
        /// Builds one "Object" element per object, and null yields null. Each null property is left
        /// out, so it keeps its constructor default on reading. A value whose runtime type has a
        /// converter that accepts strings is written as invariant text, and any other value becomes
        /// a nested "Object" element by recursion. For example an int property Count set to 5
        /// becomes &lt;Count&gt;5&lt;/Count&gt;.
        /// </summary>
        public static String SerializeToPersistedObjectXml(Object obj)
        {
            if (obj == null)
                return null;

            var type = obj.GetType();
            // Only the assembly's simple name is stored, so reading resolves the type from "type,
            // assembly" without version or public key token.
            var element = new XElement("Object", new XAttribute("type", type.FullName), new XAttribute("assembly", type.Assembly.GetName().Name));
            foreach (var property in GetPersistentProperties(type, true))
            {
                var value = property.GetValue(obj, null);
                if (value == null)
                    continue;

                // The converter comes from the runtime type here, but text written this way is
                // parsed later with the declared property type's converter.
                var converter = TypeDescriptor.GetConverter(value.GetType());
                if (converter.CanConvertFrom(typeof(String)))
                    element.Add(new XElement(property.Name, converter.ConvertToInvariantString(value)));
                else
                    element.Add(new XElement(property.Name, XElement.Parse(SerializeToPersistedObjectXml(value))));
            }

            return element.ToString();
        }
        /// <summary>
        /// Null or empty input gives null. The type must resolve, since Type.GetType is told to
        /// throw, and must either carry [SlimSerializable] or have at least one persistent
        /// property. It is created through its parameterless constructor, which may be non-public.
        /// Properties with no matching element or no setter are skipped and keep their constructor
        /// values.
        /// </summary>
        public static Object DeserializeFromPersistedObjectXml(String objXml)
        {
            if (string.IsNullOrEmpty(objXml))
                return null;

            var element = XElement.Parse(objXml);
            var typeName = (String)element.Attribute("type");
            var assemblyName = (String)element.Attribute("assembly");
            // Without an assembly attribute the bare name is resolved, which Type.GetType finds
            // only in the calling assembly or the core library.
            var type = Type.GetType(assemblyName == null ? typeName : typeName + ", " + assemblyName, true);
            var persistentProperties = GetPersistentProperties(type, true).ToList();
            if (!Attribute.IsDefined(type, typeof(SlimSerializableAttribute), true) && persistentProperties.Count == 0)
                throw new TypeLoadException("Type " + type.FullName + " is not a persistable type.");
            var obj = Activator.CreateInstance(type, true);

            foreach (var property in persistentProperties)
            {
                var entry = element.Element(property.Name);
                if (entry == null || !property.CanWrite)
                    continue;

                // Any child element means a nested object, and only the first child is read; an
                // element holding only text goes through the declared property type's converter.
                var nested = entry.Elements().FirstOrDefault();
                if (nested != null)
                    property.SetValue(obj, DeserializeFromPersistedObjectXml(nested.ToString()), null);
                else
                    property.SetValue(obj, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(entry.Value), null);
            }

            return obj;
        }

        /// <summary>
        /// Serializes an object into a base-64 encoded string
        /// </summary>
        /// <param name="graph">Object to serialize.</param>
        public static String SerializeToBase64String(Object graph)
        {
            // A null graph writes just a single zero length byte, which encodes as "AA==" and
            // reads back as null.
            using (var stream = new MemoryStream())
            {
                SlimBinaryFormatter.Serialize(graph, stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
        /// <summary>
        /// Deserializes an object from a base-64-encoded string
        /// </summary>
        /// <param name="s">The serialized graph.</param>
        public static Object DeserializeFromBase64String(String s)
        {
            // Convert.FromBase64String throws FormatException on invalid base-64 and
            // ArgumentNullException on null.
            var bytes = Convert.FromBase64String(s);
            using (var stream = new MemoryStream(bytes))
            {
                return SlimBinaryFormatter.Deserialize(stream);
            }
        }
        /// <summary>
        /// Serializes an array of strings into a single string.
        /// </summary>
        /// <param name="strings">The strings to serialize.</param>
        /// <returns>Serialized string</returns>
        public static String SerializeStringArray(String[] strings)
        {
            // A null array returns null, while a null element is written as an empty string and so
            // comes back as "" rather than null.
            if (strings == null)
                return null;

            // UncloseableStream lets the deflate stream and writer be closed while memory stays
            // readable.
            using (var memory = new MemoryStream())
            using (var deflate = new DeflateStream(new UncloseableStream(memory), CompressionMode.Compress))
            using (var writer = new BinaryWriter(deflate))
            {
                writer.Write(strings.Length);
                for (int i = 0; i < strings.Length; i++)
                    writer.Write(strings[i] ?? "");
                // Closing here flushes the deflate stream's final compressed data into memory;
                // calling memory.ToArray before this would return incomplete output.
                writer.Close();
                return Convert.ToBase64String(memory.ToArray());
            }
        }
        /// <summary>
        /// Deserializes a string serialized with SerializeStringArray.
        /// </summary>
        /// <param name="serialized">String to deserialize</param>
        /// <returns>Deserializes string array.</returns>
        public static String[] DeserializeToStringArray(String serialized)
        {
            var strings = new String[0];

            // A null input returns an empty array rather than null, so SerializeStringArray(null)
            // does not round-trip to null.
            if (serialized == null)
                return strings;

            using (var memory = new MemoryStream(Convert.FromBase64String(serialized)))
            using (var deflate = new DeflateStream(new UncloseableStream(memory), CompressionMode.Decompress))
            using (var reader = new BinaryReader(deflate))
            {
                // The count read first sizes the array; each string is then read with
                // BinaryReader's length prefix, as BinaryWriter wrote it.
                int len = reader.ReadInt32();
                strings = new String[len];
                for (int i = 0; i < len; i++)
                    strings[i] = reader.ReadString();
                reader.Close();
                return strings;
            }
        }
        /// <summary>
        /// Creates a dynamic object.
        /// </summary>
        /// <param name="typeName">Type to instantiate.</param>
        /// <param name="assemblyName">Assembly to instantiate from.</param>
        public static Object CreateDynamicInstance(String typeName, String assemblyName)
        {
            // No type is resolved here; the wrapper only holds an "Object" element naming the
            // type, plus the assembly when given, and the type is looked up only when the object
            // is converted.
            if (assemblyName == null)
                return new MungedPersistedObject(new XElement("Object", new XAttribute("type", typeName)));
            else
                return new MungedPersistedObject(new XElement("Object", new XAttribute("type", typeName), new XAttribute("assembly", assemblyName)));
        }
        /// <summary>
        /// Creates a dynamic object from serialized XML data.
        /// </summary>
        /// <param name="objectXml">Serialized object data.</param>
        public static Object CreateDynamicInstanceFromXml(String objectXml)
        {
            // Malformed XML surfaces as an exception from XElement.Parse; the named type is not
            // checked until conversion.
            return new MungedPersistedObject(XElement.Parse(objectXml));
        }

        private sealed partial class MungedPersistedObject : DynamicObject
        {
            /// <summary>
            /// The wrapped element is held by reference, so member sets change it in place and
            /// wrappers returned for nested members edit the same tree.
            /// </summary>
            private readonly XElement element;

            public MungedPersistedObject(XElement element)
            {
                this.element = element;
            }

            /// <summary>
            /// Attributes are searched before child elements, with case sensitivity taken from the
            /// binder. A matching child that has elements returns a wrapper over its first child
            /// element; otherwise its text is returned, so every found member is a string or a
            /// wrapper. No match returns false, which lets the binder report the member as missing.
            /// </summary>
            public override bool TryGetMember(GetMemberBinder binder, out Object result)
            {
                var attr = this.element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, binder.Name, binder.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                if (attr != null)
                {
                    result = attr.Value;
                    return true;
                }

                var child = this.element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, binder.Name, binder.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                if (child != null)
                {
                    if (child.HasElements)
                        result = new MungedPersistedObject(child.Elements().First());
                    else
                        result = child.Value;
                    return true;
                }

                result = null;
                return false;
            }

            /// <summary>
            /// Child elements are searched before attributes, the reverse of TryGetMember, so a
            /// name present as both reads the attribute but writes the element. The value is stored
            /// as invariant-culture text, and null removes the match. An unknown name with a
            /// non-null value becomes a new child element, and every path returns true. Example:
            /// setting Count to 5 on an element with no Count adds &lt;Count&gt;5&lt;/Count&gt;.
            /// </summary>
            public override bool TrySetMember(SetMemberBinder binder, Object value)
            {
                var text = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

                var child = this.element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, binder.Name, binder.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                if (child != null)
                {
                    if (text == null)
                        child.Remove();
                    else
                        child.Value = text;
                    return true;
                }

                var attr = this.element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, binder.Name, binder.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                if (attr != null)
                {
                    if (text == null)
                        attr.Remove();
                    else
                        attr.Value = text;
                    return true;
                }

                if (text != null)
                    this.element.Add(new XElement(binder.Name, text));
                return true;
            }

            /// <summary>
            /// Conversion to string gives the XML text. Any other target type runs the full XML
            /// deserializer, so type resolution and persistable checks can throw here. That
            /// conversion succeeds only when the result is an instance of the requested type.
            /// </summary>
            public override bool TryConvert(ConvertBinder binder, out Object result)
            {
                if (binder.Type == typeof(String))
                {
                    result = this.ToString();
                    return true;
                }

                result = DeserializeFromPersistedObjectXml(this.element.ToString());
                return result != null && binder.Type.IsInstanceOfType(result);
            }

            /// <summary>
            /// Attribute names come first, then element names with one entry per element, so a
            /// repeated child name appears more than once.
            /// </summary>
            public override IEnumerable<String> GetDynamicMemberNames()
            {
                return this.element.Attributes().Select(a => a.Name.LocalName).Concat(this.element.Elements().Select(e => e.Name.LocalName));
            }

            /// <summary>
            /// Prepends a fixed XML declaration string to the element's text; the declaration is
            /// not derived from any writer's encoding.
            /// </summary>
            public override String ToString()
            {
                return "<?xml version=\"1.0\""
                 + " encoding=\"utf-16\"?>\n"
                 + this.element.ToString();
            }
        }

        private sealed partial class UncloseableStream : Stream
        {
            /// <summary>
            /// Forwards each member shown to the wrapped stream but does not override Close or
            /// Dispose, so closing a DeflateStream or writer stacked on it leaves the wrapped
            /// stream open.
            /// </summary>
            private readonly Stream stream;

            public UncloseableStream(Stream stream)
            {
                this.stream = stream;
            }

            public override bool CanRead { get { return this.stream.CanRead; } }
            public override bool CanSeek { get { return this.stream.CanSeek; } }
            public override bool CanWrite { get { return this.stream.CanWrite; } }
            public override long Length { get { return this.stream.Length; } }
            public override long Position { get { return this.stream.Position; } set { this.stream.Position = value; } }

            public override void Flush() { this.stream.Flush(); }
            public override int Read(byte[] buffer, int offset, int count) { return this.stream.Read(buffer, offset, count); }
            public override long Seek(long offset, SeekOrigin origin) { return this.stream.Seek(offset, origin); }
            public override void SetLength(long value) { this.stream.SetLength(value); }
            public override void Write(byte[] buffer, int offset, int count) { this.stream.Write(buffer, offset, count); }
            public override int ReadByte() { return this.stream.ReadByte(); }
            public override void WriteByte(byte value) { this.stream.WriteByte(value); }
        }
    }
}
