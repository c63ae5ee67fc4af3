/*
 * Operations that bring a server to a desired configuration. Execution calls ConfigureAsync, and
 * checking compares the configuration template with collected state and records Ok or
 * NonConformant. The generic form supplies the template from a persisted Template property.
 */
using System;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Mapping;
using Privobex.Extensibility.Configurations;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    [Serializable]
    public abstract class EnsureOperation : Operation, IComparingOperation, ICollectingOperation, IExecutingOperation
    {
        public abstract Task ConfigureAsync(IOperationExecutionContext context);

        public virtual Task<PersistedConfiguration> CollectAsync(IOperationCollectionContext context)
        {
            return Task.FromResult<PersistedConfiguration>(null);
        }
        public virtual PersistedConfiguration GetConfigurationTemplate()
        {
            return null;
        }
        /// <summary>
        /// A template is required. When the template implements IHasCredentials, SetValues runs on
        /// it before it is compared with the other configuration.
        /// </summary>
        public virtual ComparisonResult Compare(PersistedConfiguration other)
        {
            var config = this.GetConfigurationTemplate();
            if (config == null)
                throw new InvalidOperationException("GetConfigurationTemplate returned null.");

            (config as IHasCredentials)?.SetValues();

            return config.Compare(other);
        }
        public virtual Task StoreConfigurationStatusAsync(PersistedConfiguration actual, ComparisonResult results, ConfigurationPersistenceContext context)
        {
            if (actual == null)
                throw new ArgumentNullException(nameof(actual));
            else if (results == null)
                throw new ArgumentNullException(nameof(results));
            else if (context == null)
                throw new ArgumentNullException(nameof(context));

            // An equal comparison yields Ok and anything else NonConformant, recorded under the
            // actual configuration's type name and key.
            return context.SetConfigurationStatusAsync(actual.ConfigurationTypeName, actual.ConfigurationKey, results.AreEqual ? ConfigurationStatus.Ok : ConfigurationStatus.NonConformant);
        }
        public virtual void AddCustomInputStateValues(OperationInputState state)
        {
        }

        protected static Task Complete() => PrivobexLib.NullTask;
        protected static Task<PersistedConfiguration> Complete(PersistedConfiguration config) => Task.FromResult(config);

        Task IExecutingOperation.ExecuteAsync(IOperationExecutionContext context) => this.ConfigureAsync(context);
        /// <summary>
        /// Explicit and not virtual, so storing an ensure operation's configuration is always a
        /// plain PersistAsync on it.
        /// </summary>
        Task ICollectingOperation.StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context) => config.PersistAsync(context);
    }
    [Undisclosed]
    public abstract class EnsureOperation<TConfig> : EnsureOperation, ITemplateContainer<TConfig>
        where TConfig : PersistedConfiguration, new()
    {
        [Persistent]
        public TConfig Template { get; set; }

        /// <summary>
        /// A null Template makes Compare throw InvalidOperationException.
        /// </summary>
        public override PersistedConfiguration GetConfigurationTemplate()
        {
            return this.Template;
        }
    }
}
