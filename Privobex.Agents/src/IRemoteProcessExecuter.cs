/*
 * Contract for reading an environment variable's value and for creating an IRemoteProcess from
 * start info.
 */
using System.Threading.Tasks;

namespace Privobex.Agents
{
    public interface IRemoteProcessExecuter
  {
    Task<string> GetEnvironmentVariableValueAsync(string name);

    IRemoteProcess CreateProcess(RemoteProcessStartInfo startInfo);
  }
}
