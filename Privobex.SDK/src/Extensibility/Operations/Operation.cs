/*
 * Common base for all operations. It describes itself from a resolved statement, logs through the
 * MessageLogged event, and runs command lines with their output routed into that log. A
 * description is made by creating a fresh instance of the operation type and calling its protected
 * GetDescription through GetDescription2. A process run either goes through the agent's remote
 * executer or starts a local process; both log standard output at debug level and standard error
 * at error level.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    [Serializable]
    [SlimSerializable]
    [AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.Otter | PrivobexProduct.Hedgehog)]
    public abstract class Operation : ILogSink
    {
        /// <summary>
        /// Not serialized, so subscribers do not travel with a serialized operation and must be
        /// attached again.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<LogMessageEventArgs> MessageLogged;

        protected abstract ExtendedRichDescription GetDescription(IOperationConfiguration config);

        /// <summary>
        /// Internal constructor, so only code that can see internal members can derive directly, as
        /// the collect, ensure and execute bases do.
        /// </summary>
        internal Operation()
        {
        }

        public virtual OperationProgress GetProgress()
        {
            return null;
        }
        /// <summary>
        /// Copies only the level and the text of the message into the event arguments; nothing
        /// happens when no handler is attached.
        /// </summary>
        public void Log(IMessage message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message));
        public static string GetLogScopeName(Type operationType, ActionStatement statement)
        {
            if (operationType == null)
                throw new ArgumentNullException(nameof(operationType));
            if (statement == null)
                throw new ArgumentNullException(nameof(statement));

            // Any failure while building the description falls back to the display name or the
            // full type name. One example is a type without a public parameterless constructor.
            try
            {
                var desc = GetOperationDescription(operationType, statement);

                // The long description, when present, is appended after a single space.
                var logDesc = desc.ShortDescription.ToString();
                if (desc.LongDescription != null)
                    logDesc += " " + desc.LongDescription.ToString();

                return logDesc;
            }
            catch
            {
                return operationType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? operationType.FullName;
            }
        }
        public static ExtendedRichDescription GetOperationDescription(Type operationType, ActionStatement statement) => GetDescription(operationType, statement);

        /// <summary>
        /// Gets a description of the specified operation type.
        /// </summary>
        /// <param name="operationType">Type of the operation.</param>
        /// <param name="statement">Resolved configuration of the operation.</param>
        /// <returns>Description of the operation.</returns>
        public static ExtendedRichDescription GetDescription(Type operationType, ActionStatement statement)
        {
            if (operationType == null)
                throw new ArgumentNullException(nameof(operationType));
            if (statement == null)
                throw new ArgumentNullException(nameof(statement));

            // Needs a constructor that Activator can call with no arguments; the instance exists
            // only to produce the description.
            var operation = (Operation)Activator.CreateInstance(operationType);
            var config = new OperationConfiguration(operationType, statement);
            // GetDescription2 is the internal bridge to the protected abstract GetDescription.
            return operation.GetDescription2(config);
        }

        protected async Task<int> ExecuteCommandLineAsync(IOperationExecutionContext context, RemoteProcessStartInfo startInfo)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (startInfo == null)
                throw new ArgumentNullException(nameof(startInfo));

            // The context's agent supplies the process executer, so the command runs wherever that
            // agent runs.
            var executer = context.Agent.GetService<IRemoteProcessExecuter>();
            using (var process = executer.CreateProcess(startInfo))
            {
                process.OutputDataReceived += (s, e) => this.LogProcessOutput(e.Data);
                process.ErrorDataReceived += (s, e) => this.LogProcessError(e.Data);
                // Handlers are attached before Start so no early output is lost.
                process.Start();

                await process.WaitAsync(context.CancellationToken).ConfigureAwait(false);
                // A missing exit code is reported as -1.
                return process.ExitCode ?? -1;
            }
        }
        protected virtual void LogProcessOutput(string text)
        {
            // Null or blank lines are skipped; the rest go to the log at debug level here, and
            // error lines at error level below.
            if (!string.IsNullOrWhiteSpace(text))
                this.LogDebug(text);
        }
        protected virtual void LogProcessError(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                this.LogError(text);
        }

        /// <summary>
        /// Raises MessageLogged with ready-made arguments; null arguments are rejected.
        /// </summary>
        protected virtual void OnMessageLogged(LogMessageEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            this.MessageLogged?.Invoke(this, e);
        }

        internal ExtendedRichDescription GetDescription2(IOperationConfiguration config)
        {
            return this.GetDescription(config);
        }
        internal async Task<int> ExecuteCommandLineLocalAsync(IRemoteOperationExecutionContext context, RemoteProcessStartInfo startInfo)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (startInfo == null)
                throw new ArgumentNullException(nameof(startInfo));

            // Same flow as ExecuteCommandLineAsync, but the process starts on the local machine
            // rather than through the agent's executer.
            using (var process = new LocalProcess(startInfo))
            {
                process.OutputDataReceived += (s, e) => this.LogProcessOutput(e.Data);
                process.ErrorDataReceived += (s, e) => this.LogProcessError(e.Data);
                process.Start();

                await process.WaitAsync(context.CancellationToken).ConfigureAwait(false);
                return process.ExitCode ?? -1;
            }
        }
    }
}
