/*
 * Method executers: RemoteMethodExecuter calls a delegate's method through an agent connection,
 * and LocalMethodExecuter is what the agent uses to run such a call. A method that returns a task
 * is awaited, and the task's result is returned.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    public sealed class RemoteMethodExecuter
    {
        private readonly IRemoteMethodExecuter executer;

        public RemoteMethodExecuter(IRemoteMethodExecuter executer) => this.executer = executer;

        /// <summary>
        /// This blocks the calling thread until the async call completes, and an exception from it
        /// surfaces unwrapped through GetResult.
        /// </summary>
        public T CallMethod<T>(Delegate method, params object[] arguments) => this.CallMethodAsync<T>(method, arguments).GetAwaiter().GetResult();

        public void CallMethod(Delegate method, params object[] arguments) => this.CallMethodAsync(method, arguments).GetAwaiter().GetResult();

        /// <summary>
        /// The non-generic form discards whatever result the call returns.
        /// </summary>
        public Task CallMethodAsync(Delegate method, params object[] arguments) => this.executer.InvokeMethodAsync(method.Method, method.Target, arguments);

        /// <summary>
        /// A null result casts to a reference type as null. A null cast to a non-nullable value
        /// type T throws NullReferenceException.
        /// </summary>
        public async Task<T> CallMethodAsync<T>(Delegate method, params object[] arguments)
            => (T)await this.executer.InvokeMethodAsync(method.Method, method.Target, arguments).ConfigureAwait(false);
    }

    internal sealed class LocalMethodExecuter : IRemoteMethodExecuter
    {
        public async Task<object> InvokeMethodAsync(MethodBase method, object instance, object[] parameters)
        {
            object result;
            try
            {
                // Reflection wraps any exception thrown by the method in
                // TargetInvocationException.
                result = method.Invoke(instance, parameters);
            }
            catch (TargetInvocationException ex)
            {
                // This rethrows the method's own exception with its original stack trace. The
                // throw after it never runs; it only lets the catch block end without assigning
                // result.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            if (result is Task task)
            {
                await task.ConfigureAwait(false);
                var returnType = ((MethodInfo)method).ReturnType;
                // The declared return type decides the result. Task<int> completing with 5 returns
                // boxed 5, a plain Task returns null, and a method declared as Task that returns a
                // Task<int> also gives null.
                result = returnType.IsGenericType ? returnType.GetProperty("Result").GetValue(task) : null;
            }

            return result;
        }
    }
}
