/*
 * Stand-in for the host product's configuration store, which is not part of this code. It keeps
 * the configurations that operations persist, and the status recorded for each, in memory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privobex.Extensibility.Configurations
{
    public sealed class ConfigurationPersistenceContext
    {
        public Dictionary<Tuple<string, string>, PersistedConfiguration> Configurations { get; } = new Dictionary<Tuple<string, string>, PersistedConfiguration>();
        public Dictionary<Tuple<string, string>, ConfigurationStatus> Statuses { get; } = new Dictionary<Tuple<string, string>, ConfigurationStatus>();

        public Task StoreConfigurationAsync(PersistedConfiguration configuration)
        {
            this.Configurations[Tuple.Create(configuration.ConfigurationTypeName, configuration.ConfigurationKey)] = configuration;
            return PrivobexLib.NullTask;
        }

        public Task SetConfigurationStatusAsync(string typeName, string key, ConfigurationStatus status)
        {
            this.Statuses[Tuple.Create(typeName, key)] = status;
            return PrivobexLib.NullTask;
        }
    }
}
