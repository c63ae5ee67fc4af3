/*
 * Contract for invoking a reflected method on an instance with parameters, returning its result
 * asynchronously.
 */
using System.Reflection;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    public interface IRemoteMethodExecuter
  {
    Task<object> InvokeMethodAsync(MethodBase method, object instance, object[] parameters);
  }
}
