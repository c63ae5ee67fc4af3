/*
 * Contract for running a remote job with a cancellation token and returning its result as an
 * object.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    public interface IRemoteJobExecuter
  {
    Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken);
  }
}
