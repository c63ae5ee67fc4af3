/*
 * Writes and reads a compact binary form of objects whose public properties carry [Persistent]. A
 * graph is a length-prefixed assembly-qualified type name, then one record per property (name,
 * flags byte, optional value type name, data), ended by a zero length; a zero type length alone
 * stands for null. Values with a string converter are stored as invariant UTF-8 text and all
 * others as nested graphs. Properties marked Encrypted are AES-encrypted with a fixed key and the
 * new Aes instance's IV written ahead of the ciphertext. Every length uses the 7-bit variable
 * encoding of WriteLength and ReadLength.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Privobex.Serialization
{
    public static class SlimBinaryFormatter
    {
        /// <summary>
        /// SHA-256 output is 32 bytes, so this is an AES-256 key; the same static key serves both
        /// Serialize and Deserialize, so data written by one process can be read by another.
        /// </summary>
        private static readonly Byte[] EncryptionKey = SHA256.Create().ComputeHash(UTF8Encoding.UTF8.GetBytes("<persistence-encryption-key>"));

        /// <summary>
        /// Compares properties by name only, so when a type reports more than one property of the
        /// same name just the first returned is written. On reading, ToDictionary would throw on
        /// such duplicates without it.
        /// </summary>
        private sealed class PropertyNameComparer : EqualityComparer<PropertyInfo>
        {
            public readonly static PropertyNameComparer Instance = new PropertyNameComparer();
            public override Boolean Equals(PropertyInfo x, PropertyInfo y)
            {
                return x.Name == y.Name;
            }

            public override Int32 GetHashCode(PropertyInfo obj)
            {
                return obj.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Null means only the name and this byte are written; HasValue means data follows,
        /// preceded by a value type name unless ImplicitType is set.
        /// </summary>
        [Flags]
        private enum SerializationFlags : Byte
        {
            Null = 0x00,
            HasValue = 0x01,
            /// <summary>
            /// Data is a nested graph from this formatter, not converter text.
            /// </summary>
            BinaryFormatter = 0x02,
            /// <summary>
            /// No value type name is written, and the reader uses the declared property type.
            /// </summary>
            ImplicitType = 0x04
        }

        /// <summary>
        /// Properties come from GetPersistentProperties without interface inspection, so
        /// [Persistent] placed only on an interface is not written by this formatter.
        /// </summary>
        public static void Serialize(Object obj, Stream stream)
        {
            if (obj == null)
            {
                // A single zero byte is the whole null graph, matched by the zero type length
                // check in Deserialize.
                SlimBinaryFormatter.WriteLength(stream, 0);
                return;
            }

            var type = obj.GetType();
            var typeBytes = UTF8Encoding.UTF8.GetBytes(type.AssemblyQualifiedName);
            SlimBinaryFormatter.WriteLength(stream, typeBytes.Length);
            stream.Write(typeBytes, 0, typeBytes.Length);

            var properties = Persistence.GetPersistentProperties(type, false)
                .Distinct(PropertyNameComparer.Instance);

            foreach (var prop in properties)
            {
                var nameBytes = UTF8Encoding.UTF8.GetBytes(prop.Name);
                SlimBinaryFormatter.WriteLength(stream, nameBytes.Length);
                stream.Write(nameBytes, 0, nameBytes.Length);

                var val = prop.GetValue(obj, null);
                if (val == null)
                {
                    stream.WriteByte((Byte)SerializationFlags.Null);
                    continue;
                }

                // Example: a property declared object holding the int 5 gets HasValue only, so the
                // Int32 type name is written before the text "5"; declared as int, it also gets
                // ImplicitType and no type name.
                var flags = SerializationFlags.HasValue;
                Byte[] data;
                var converter = TypeDescriptor.GetConverter(val.GetType());
                if (converter.CanConvertFrom(typeof(String)))
                {
                    data = UTF8Encoding.UTF8.GetBytes(converter.ConvertToInvariantString(val));
                    if (val.GetType() == prop.PropertyType)
                        flags |= SerializationFlags.ImplicitType;
                }
                else
                {
                    // A nested graph names its own type, so ImplicitType is always set here.
                    data = SlimBinaryFormatter.SerializeToByteArray(val);
                    flags |= SerializationFlags.BinaryFormatter | SerializationFlags.ImplicitType;
                }

                // Encryption wraps the encoded bytes from either path; the stored data is the IV
                // followed by PKCS7-padded ciphertext.
                var attribute = (PersistentAttribute)Attribute.GetCustomAttribute(prop, typeof(PersistentAttribute), true);
                if (attribute != null && attribute.Encrypted)
                {
                    using (var aes = Aes.Create())
                    {
                        aes.Key = EncryptionKey;
                        aes.Padding = PaddingMode.PKCS7;
                        using (var encryptor = aes.CreateEncryptor())
                        {
                            var encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
                            data = new Byte[aes.IV.Length + encrypted.Length];
                            Array.Copy(aes.IV, data, aes.IV.Length);
                            Array.Copy(encrypted, 0, data, aes.IV.Length, encrypted.Length);
                        }
                    }
                }

                // Record order is fixed: flags, then the optional type name, then the data, which
                // Deserialize reads in the same sequence.
                stream.WriteByte((Byte)flags);

                if ((flags & SerializationFlags.ImplicitType) != SerializationFlags.ImplicitType)
                {
                    var valueTypeBytes = UTF8Encoding.UTF8.GetBytes(val.GetType().AssemblyQualifiedName);
                    SlimBinaryFormatter.WriteLength(stream, valueTypeBytes.Length);
                    stream.Write(valueTypeBytes, 0, valueTypeBytes.Length);
                }

                SlimBinaryFormatter.WriteLength(stream, data.Length);
                stream.Write(data, 0, data.Length);
            }

            // Deserialize reads this as a name length of zero and stops.
            SlimBinaryFormatter.WriteLength(stream, 0);
        }
        /// <summary>
        /// leaveOpen keeps the caller's stream open. The type must resolve and be persistable as in
        /// the XML reader, and it is created through its parameterless constructor, even a
        /// non-public one. Records are consumed even for unknown or read-only properties so the
        /// stream stays aligned. Their values are dropped, so data with removed properties still
        /// loads.
        /// </summary>
        public static Object Deserialize(Stream stream)
        {
            using (var reader = new BinaryReader(stream, new UTF8Encoding(false), true))
            {
                var typeLength = SlimBinaryFormatter.ReadLength(stream);
                if (typeLength == 0)
                    return null;

                var type = Type.GetType(UTF8Encoding.UTF8.GetString(reader.ReadBytes(typeLength)), true);
                var properties = Persistence.GetPersistentProperties(type, false)
                    .Distinct(PropertyNameComparer.Instance)
                    .ToDictionary(p => p.Name);
                if (!Attribute.IsDefined(type, typeof(SlimSerializableAttribute), true) && properties.Count == 0)
                    throw new TypeLoadException("Type " + type.FullName + " is not a persistable type.");
                var obj = Activator.CreateInstance(type, true);

                int nameLength;
                while ((nameLength = SlimBinaryFormatter.ReadLength(stream)) > 0)
                {
                    var name = UTF8Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
                    var flags = (SerializationFlags)reader.ReadByte();
                    PropertyInfo prop;
                    properties.TryGetValue(name, out prop);

                    if ((flags & SerializationFlags.HasValue) != SerializationFlags.HasValue)
                    {
                        // A null only replaces writable reference-type properties; value-type
                        // properties, nullable ones included, keep their constructor value.
                        if (prop != null && prop.CanWrite && !prop.PropertyType.IsValueType)
                            prop.SetValue(obj, null, null);
                        continue;
                    }

                    String valueTypeName = null;
                    if ((flags & SerializationFlags.ImplicitType) != SerializationFlags.ImplicitType)
                        valueTypeName = UTF8Encoding.UTF8.GetString(reader.ReadBytes(SlimBinaryFormatter.ReadLength(stream)));

                    // Data is read before the property check so the next record starts at the
                    // right byte.
                    var data = reader.ReadBytes(SlimBinaryFormatter.ReadLength(stream));
                    if (prop == null || !prop.CanWrite)
                        continue;

                    var attribute = (PersistentAttribute)Attribute.GetCustomAttribute(prop, typeof(PersistentAttribute), true);
                    if (attribute != null && attribute.Encrypted)
                    {
                        using (var aes = Aes.Create())
                        {
                            aes.Key = EncryptionKey;
                            aes.Padding = PaddingMode.PKCS7;
                            // AES BlockSize is 128 bits, so the first 16 bytes are the IV that
                            // Serialize wrote; a wrong key or damaged data usually fails the
                            // padding check with a CryptographicException.
                            var ivLength = aes.BlockSize / 8;
                            aes.IV = data.Take(ivLength).ToArray();
                            using (var decryptor = aes.CreateDecryptor())
                                data = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
                        }
                    }

                    Object value;
                    if ((flags & SerializationFlags.BinaryFormatter) == SerializationFlags.BinaryFormatter)
                    {
                        value = SlimBinaryFormatter.DeserializeFromByteArray(data);
                    }
                    else
                    {
                        // An explicit type name is resolved with Type.GetType, which throws when
                        // it cannot be found.
                        var valueType = valueTypeName == null ? prop.PropertyType : Type.GetType(valueTypeName, true);
                        value = TypeDescriptor.GetConverter(valueType).ConvertFromInvariantString(UTF8Encoding.UTF8.GetString(data));
                    }

                    prop.SetValue(obj, value, null);
                }

                return obj;
            }
        }

        public static Byte[] SerializeToByteArray(Object obj)
        {
            using (var ms = new MemoryStream())
            {
                SlimBinaryFormatter.Serialize(obj, ms);
                return ms.ToArray();
            }
        }
        public static Object DeserializeFromByteArray(Byte[] data)
        {
            // The reader owns the MemoryStream and disposes it after Deserialize returns.
            using (var reader = new BinaryReader(new MemoryStream(data), new UTF8Encoding(false)))
                return Deserialize(reader.BaseStream);
        }

        /// <summary>
        /// Writes 7 bits per byte, lowest group first, setting the high bit on every byte but the
        /// last; 300 becomes 0xAC 0x02 (44 with the continuation bit, then 2). The caller must
        /// leave room for up to five bytes, and offset ends just after the last byte written.
        /// </summary>
        public static void WriteLength(Byte[] data, ref Int32 offset, Int32 length)
        {
            while (length >= 128)
            {
                data[offset++] = (Byte)((length % 128) | 0x80);
                length /= 128;
            }
            data[offset++] = (Byte)(length);
        }
        public static void WriteLength(Stream stream, Int32 length)
        {
            while (length >= 128)
            {
                stream.WriteByte((Byte)((length % 128) | 0x80));
                length /= 128;
            }
            stream.WriteByte((Byte)(length));
        }
        public static void WriteLength(BinaryWriter writer, Int32 length)
        {
            WriteLength(writer.BaseStream, length);
        }

        /// <summary>
        /// Reverses WriteLength: 0xAC 0x02 gives 44 | (2 &lt;&lt; 7) = 300. Reading past the array
        /// end throws IndexOutOfRangeException.
        /// </summary>
        public static Int32 ReadLength(Byte[] data, ref Int32 offset)
        {
            Int32 length = 0, shift = 0;
            Int32 last;
            while (((last = data[offset++]) & 0x80) == 0x80)
            {
                length |= (last & 0x7F) << shift;
                shift += 7;
            }
            length |= (last & 0x7F) << shift;

            return length;
        }
        /// <summary>
        /// ReadByte returns -1 at end of stream, and -1 has the 0x80 bit set, so the end check is
        /// needed inside the loop as well as after it.
        /// </summary>
        public static Int32 ReadLength(Stream stream)
        {
            Int32 length = 0, shift = 0;
            Int32 last;
            while (((last = stream.ReadByte()) & 0x80) == 0x80)
            {
                if (last < 0)
                    throw new EndOfStreamException();
                length |= (last & 0x7F) << shift;
                shift += 7;
            }
            if (last < 0)
                throw new EndOfStreamException();
            length |= (last & 0x7F) << shift;

            return length;
        }
        public static Int32 ReadLength(BinaryReader reader)
        {
            return ReadLength(reader.BaseStream);
        }
    }
}
