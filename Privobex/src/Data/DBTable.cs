using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Privobex.Data
{
    /// <summary>
    /// Maps result columns onto the public writable properties of TRow that have the same name.
    /// </summary>
    internal static class DBTable<TRow> where TRow : class, new()
    {
        public delegate void TypeParser(DbDataReader reader, object value, TRow row);

        public static readonly DescriptorList ColumnDescriptors = new DescriptorList();

        /// <summary>
        /// Fills the descriptors on first use and returns their count.
        /// </summary>
        public static int PopulateDescriptors()
        {
            lock (ColumnDescriptors)
            {
                if (ColumnDescriptors.Count == 0)
                {
                    foreach (var property in typeof(TRow).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (property.CanWrite)
                            ColumnDescriptors.Add(new ColumnDescriptor(property));
                    }
                }

                return ColumnDescriptors.Count;
            }
        }

        public sealed class DescriptorList : List<ColumnDescriptor>
        {
            /// <summary>
            /// Returns the index of the first of the first length descriptors that matches, or -1.
            /// </summary>
            public int Find(Predicate<ColumnDescriptor> match, int length)
            {
                return this.FindIndex(0, length, match);
            }
        }

        public sealed class ColumnDescriptor
        {
            public ColumnDescriptor(PropertyInfo property)
            {
                this.ColumnName = property.Name;
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                this.ColumnTypeParser = (reader, value, row) => property.SetValue(row, value == null || value is DBNull ? null : Convert.ChangeType(value, type), null);
            }

            public string ColumnName { get; }
            public TypeParser ColumnTypeParser { get; }
        }
    }
}
