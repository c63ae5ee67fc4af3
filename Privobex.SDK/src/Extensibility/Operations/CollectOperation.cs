/*
 * Base types for operations that collect a configuration and then store it; the generic form
 * routes both steps through typed methods.
 */
using System;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Documentation;
using Privobex.Extensibility.Configurations;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    [Serializable]
    [AppliesTo(PrivobexProduct.Otter)]
    public abstract class CollectOperation : Operation, ICollectingOperation
    {
        public abstract Task<PersistedConfiguration> CollectAsync(IOperationCollectionContext context);
        /// <summary>
        /// By default, storage persists the collected configuration through its own PersistAsync.
        /// </summary>
        public virtual Task StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context)
        {
            return config.PersistAsync(context);
        }

        protected static Task<PersistedConfiguration> Complete(PersistedConfiguration config) => Task.FromResult(config);
    }
    [Serializable]
    [Undisclosed]
    public abstract class CollectOperation<TConfig> : CollectOperation
        where TConfig : PersistedConfiguration, new()
    {
        public abstract Task<TConfig> CollectConfigAsync(IOperationCollectionContext context);

        /// <summary>
        /// Sealed so the untyped entry point always goes through the typed CollectConfigAsync;
        /// await widens the typed result to PersistedConfiguration.
        /// </summary>
        public sealed override async Task<PersistedConfiguration> CollectAsync(IOperationCollectionContext context) => await CollectConfigAsync(context);
        /// <summary>
        /// Subclasses override StoreConfigAsync instead, and its default falls back to
        /// PersistAsync.
        /// </summary>
        public sealed override Task StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context) => StoreConfigAsync(config, context);
        public virtual Task StoreConfigAsync(PersistedConfiguration config, ConfigurationPersistenceContext context)
        {
            return base.StoreAsync(config, context);
        }

        protected static Task<TConfig> Complete(TConfig config) => Task.FromResult(config);
    }
}
