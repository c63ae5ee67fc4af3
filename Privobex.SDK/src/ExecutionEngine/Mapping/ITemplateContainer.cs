/*
 * An operation that carries the configuration template it brings a server to.
 */
namespace Privobex.ExecutionEngine.Mapping
{
    public interface ITemplateContainer<TConfig>
    {
        TConfig Template { get; }
    }
}
