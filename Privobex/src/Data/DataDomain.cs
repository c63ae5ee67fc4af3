/*
 * Reflects over TDomain's public static string fields, treating their values as valid codes and
 * their spaced field names as display names. Validation and lookups match codes exactly and
 * case-sensitively. Fields marked UndocumentedAttribute are left out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Privobex.Documentation;

namespace Privobex.Data
{
    /// <summary>
    /// Provides valid data domain values for this SDK version
    /// and provides runtime validation and introspection
    /// </summary>
    /// <typeparam name="TDomain">The containing class</typeparam>
    public abstract class DataDomain<TDomain> where TDomain : DataDomain<TDomain>
    {
        #region Static Methods

        /// <summary>
        /// Throws ArgumentException naming the domain role and code when the code matches no field
        /// value.
        /// </summary>
        public static void Validate(string code)
        {
            if (!TryGetName(code, out _))
                throw new ArgumentException(
                    string.Format(
                        "The database {0} '{1}' is invalid for this SDK version; see " + typeof(TDomain).Name + ".* for valid values.",
                        GetDomainRole(),
                        code
                    )
                );
        }
        /// <summary>
        /// Returns null instead of throwing for an unknown code.
        /// </summary>
        public static string GetName(string code)
        {
            TryGetName(code, out var name);
            return name;
        }
        /// <summary>
        /// Lists display names, not codes, with duplicates removed and sorted by the default string
        /// comparer.
        /// </summary>
        public static IEnumerable<string> GetValues()
        {
            return GetAllDomainValues().Select(v => v.Value).Distinct().OrderBy(v => v);
        }
        public static string[] ToArray()
        {
            return GetValues().ToArray();
        }

        #endregion

        #region Non-Multi-Byte Implementation

        /// <summary>
        /// Accepts either a code or a display name and returns the display name; First throws
        /// InvalidOperationException when nothing matches.
        /// </summary>
        public static string ParseName(string name)
        {
            return GetAllDomainValues().First(v => v.Key == name || v.Value == name).Value;
        }
        public static string TryParseName(string name)
        {
            // Wrapping each pair in a nullable lets FirstOrDefault return null for no match
            // instead of a default pair.
            return GetAllDomainValues().Select(v => new KeyValuePair<string, string>?(v)).FirstOrDefault(v => v.Value.Key == name || v.Value.Value == name)?.Value;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Lowercases the type name up to its first "Role": MemberRoleCodes gives member, and a
        /// name without Role is used whole.
        /// </summary>
        private static string GetDomainRole()
        {
            string name = typeof(TDomain).Name;
            int index = name.IndexOf("Role");

            return (index == -1 ? name : name.Substring(0, index)).ToLower();
        }

        private static bool TryGetName(string code, out string name)
        {
            // When two fields share a code, the first one reflection returns wins.
            name = GetAllDomainValues().Select(v => new KeyValuePair<string, string>?(v)).FirstOrDefault(v => v.Value.Key == code)?.Value;
            return name != null;
        }

        private static IEnumerable<KeyValuePair<string, string>> GetAllDomainValues()
        {
            // Matches each capital letter so the field name gets a space before every one,
            // PendingReview becoming " Pending Review".
            var nameRegex = new Regex(@"(?<1>[A-Z])");
            // A null field value falls back to the field name as the code; const fields are
            // included, since reflection lists them as static fields.
            return typeof(TDomain)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(string))
                .Where(f => f.GetCustomAttribute<UndocumentedAttribute>() == null)
                .Select(
                    f => new KeyValuePair<string, string>(
                        (string)f.GetValue(null) ?? f.Name,
                        nameRegex.Replace(f.Name, m => " " + m.Groups[1].Value)
                    )
                );
        }

        #endregion
    }
}
