/*
 * Base for operations that simply run: subclasses implement ExecuteAsync and can run command lines
 * whose output and errors are logged through Operation.
 */
using System;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    [Serializable]
    public abstract class ExecuteOperation : Operation, IExecutingOperation
    {
        public abstract Task ExecuteAsync(IOperationExecutionContext context);

        protected static Task Complete => PrivobexLib.NullTask;

        /// <summary>
        /// Hides the base method with the same signature and forwards to it, so the behavior is
        /// unchanged.
        /// </summary>
        protected new Task<int> ExecuteCommandLineAsync(IOperationExecutionContext context, RemoteProcessStartInfo startInfo)
        {
            return base.ExecuteCommandLineAsync(context, startInfo);
        }

        protected override void LogProcessOutput(string text) => base.LogProcessOutput(text);
        protected override void LogProcessError(string text) => base.LogProcessError(text);
    }
}
