/*
 * What the engine asks of an operation: to run, to collect and store a configuration, and to
 * compare a configuration with its template and record the outcome.
 */
using System.Threading.Tasks;
using Privobex.Extensibility.Configurations;

namespace Privobex.Extensibility.Operations
{
    public interface IExecutingOperation
    {
        Task ExecuteAsync(IOperationExecutionContext context);
    }

    public interface ICollectingOperation
    {
        Task<PersistedConfiguration> CollectAsync(IOperationCollectionContext context);
        Task StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context);
    }

    public interface IComparingOperation
    {
        ComparisonResult Compare(PersistedConfiguration other);
        Task StoreConfigurationStatusAsync(PersistedConfiguration actual, ComparisonResult results, ConfigurationPersistenceContext context);
    }
}
