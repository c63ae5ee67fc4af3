/*
 * A configuration that operations collect, compare with a template and persist. Its key comes from
 * the property marked ConfigurationKey, and a comparison lists each persistent property whose
 * value differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.Serialization;

namespace Privobex.Extensibility.Configurations
{
    [Serializable]
    [SlimSerializable]
    public abstract class PersistedConfiguration
    {
        public virtual string ConfigurationTypeName => this.GetType().Name;

        /// <summary>
        /// Returns the value of the first property carrying ConfigurationKeyAttribute, as text. The
        /// result is null when no property has the attribute or its value is null. If several have
        /// it, whichever GetProperties lists first wins.
        /// </summary>
        public virtual string ConfigurationKey
            => this.GetType().GetProperties().FirstOrDefault(p => p.IsDefined(typeof(ConfigurationKeyAttribute)))?.GetValue(this)?.ToString();

        /// <summary>
        /// Compares this configuration (desired) with other (actual), using this object's runtime
        /// type's properties. other must be an instance of each property's declaring type, or
        /// GetValue throws. A null other makes every actual value null, and since Convert.ToString
        /// turns a null value into "", even an empty desired property then counts as different.
        /// </summary>
        public virtual ComparisonResult Compare(PersistedConfiguration other)
        {
            var differences = this.GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(PersistentAttribute)))
                .Select(p => new Difference(p.Name, Convert.ToString(p.GetValue(this)), other == null ? null : Convert.ToString(p.GetValue(other))))
                .Where(d => d.DesiredValue != d.ActualValue);
            // ToList runs the lazy query once here, and ComparisonResult copies the list again.
            return new ComparisonResult(differences.ToList());
        }

        public virtual Task PersistAsync(ConfigurationPersistenceContext context) => context.StoreConfigurationAsync(this);
    }

    public sealed class ComparisonResult
    {
        public ComparisonResult(IEnumerable<Difference> differences) => this.Differences = differences.ToList();

        public IReadOnlyList<Difference> Differences { get; }
        /// <summary>
        /// Equal exactly when no persistent property differed.
        /// </summary>
        public bool AreEqual => this.Differences.Count == 0;
    }

    public sealed class Difference
    {
        public Difference(string name, string desiredValue, string actualValue) => (this.Name, this.DesiredValue, this.ActualValue) = (name, desiredValue, actualValue);

        public string Name { get; }
        public string DesiredValue { get; }
        public string ActualValue { get; }
    }

    public enum ConfigurationStatus
    {
        Unknown,
        Ok,
        NonConformant
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigurationKeyAttribute : Attribute
    {
    }
}
