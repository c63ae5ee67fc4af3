/*
 * A client that turns method calls, job runs, process starts and cancellations into HTTP content
 * objects passed to the base class's InvokeMethodAsync. File opens and process checks go through
 * RemoteExecutions instead. Jobs are serialized to bytes first, and data streamed back during a
 * job goes to the job executer's HandleResponseData. A remote process is tracked by the Guid that
 * Start receives; waiting, terminating and disposing all depend on that id, and Guid.Empty means
 * the process has not started.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Agents
{
    /// <summary>
    /// Provides remote execution via the Privobex Agent protocol.
    /// </summary>
    [Undisclosed]
    public sealed partial class PrivobexAgentClient : PrivobexAgentClientBase, IRemoteMethodExecuter
    {
        /// <summary>
        /// Invokes the specified instance or static method and returns the result.
        /// </summary>
        /// <param name="method">Method to invoke.</param>
        /// <param name="targetObject">Target object for instance method; null for static methods.</param>
        /// <param name="arguments">Method arguments.</param>
        /// <returns>The method result.</returns>
        public Task<object> InvokeMethodAsync(MethodBase method, object targetObject, object[] arguments)
        {
            var httpContent = new MethodCallHttpContent(method, targetObject, arguments);
            return this.InvokeMethodAsync(httpContent);
        }
        public async Task<Stream> OpenFileAsync(string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            var tuple = await RemoteExecutions.OpenFile(fileName, fileMode, fileAccess, fileShare).ConfigureAwait(false);
            // Wraps the tuple returned for the opened file in a CachedReadStream with a
            // five-second span and returns that wrapper to the caller.
            return new CachedReadStream(TimeSpan.FromSeconds(5), this, tuple);
        }
        public IRemoteProcess CreateProcess(RemoteProcessStartInfo startInfo) => new RemoteProcess(this, startInfo);

        public Task<object> ExecuteJobAsync(RemoteJob job)
        {
            // The task is returned without being awaited, so the memory stream is disposed at
            // once. ToArray gives the content its own byte array that outlives the stream.
            using (var stream = new MemoryStream())
            {
                RemoteJobSerializer.SerializeJob(job, stream);
                stream.Position = 0;
                var httpContent = new ExecuteJobHttpContent(stream.ToArray());
                return this.InvokeMethodAsync(httpContent, d => job.Executer.HandleResponseData(job, d));
            }
        }

        /// <summary>
        /// Gets the version, assemblies, and extensions associated with this hosted agent.
        /// </summary>
        /// <returns>Task that produces the result.</returns>
        public Task<HostedAgentStatus> GetAgentStatusAsync()
        {
            return this.InvokeMethodAsync<HostedAgentStatus>(AgentMethods.GetAgentVersion, this);
        }
        /// <summary>
        /// Gets the root directory created/used by the Privobex Agent on this machine.
        /// </summary>
        /// <returns>String representation of the path.</returns>
        public Task<string> GetAgentRootPathAsync()
        {
            return this.InvokeMethodAsync<string>(AgentMethods.GetAgentRootPath, this);
        }
        /// <summary>
        /// Gets the application's temp path on the remote agent.
        /// </summary>
        /// <returns>String representation of the path.</returns>
        public Task<string> GetTempPathAsync()
        {
            return this.InvokeMethodAsync<string>(AgentMethods.GetTempPath, this);
        }

        internal void CancelJob(Guid jobId)
        {
            // An empty id is rejected with ArgumentException before any content is built.
            if (jobId == Guid.Empty)
                throw new ArgumentException("Job ID is Guid.Empty.", nameof(jobId));

            var httpContent = new CancelJobHttpContent(jobId);
            // Waits up to five seconds and ignores whether the request finished in time. If the
            // request faults within that span, Wait throws an AggregateException.
            this.InvokeMethodAsync(httpContent, throwCancelled: false).Wait(TimeSpan.FromSeconds(5));
        }

        private sealed class RemoteProcess : IRemoteProcess
        {
            private PrivobexAgentClient agent;
            private RemoteProcessStartInfo psi;
            /// <summary>
            /// Stays Guid.Empty until Start stores the returned id. While it is empty, Wait and
            /// WaitAsync return at once and Terminate does nothing.
            /// </summary>
            private Guid processId = Guid.Empty;

            public RemoteProcess(PrivobexAgentClient agent, RemoteProcessStartInfo startInfo)
            {
                if (agent == null)
                    throw new ArgumentNullException(nameof(agent));
                if (startInfo == null)
                    throw new ArgumentNullException(nameof(startInfo));

                this.agent = agent;
                this.psi = startInfo;
            }

            public event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;
            public event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;
            public event EventHandler Exited;

            public int? ExitCode { get; private set; }

            public async Task WaitAsync(CancellationToken cancellationToken)
            {
                Task<bool> task;
                do
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (this.processId == Guid.Empty)
                        return;
                    // Starts a new running check on each pass; a check that is still pending from
                    // the previous pass is not read again.
                    task = RemoteExecutions.IsProcessRunning(this.processId);
                    // Waits for the check or five seconds, whichever comes first. If the delay
                    // wins, task is incomplete and the loop polls again. Cancellation during this
                    // wait ends the loop and returns without throwing; only a cancellation seen at
                    // the top of a pass throws.
                    await Task.WhenAny(task, Task.Delay(5000, cancellationToken)).ConfigureAwait(false);
                } while (!cancellationToken.IsCancellationRequested && (!task.IsCompleted || task.Result));

                if (!cancellationToken.IsCancellationRequested)
                    this.RaiseResult(await RemoteExecutions.GetProcessResult(this.processId).ConfigureAwait(false));
            }
            public void Wait(CancellationToken cancellationToken)
            {
                if (this.processId == Guid.Empty)
                    return;
                // The first check blocks the caller. If the token is already cancelled here, the
                // loop is skipped and the method returns without throwing.
                bool running = RemoteExecutions.IsProcessRunning(this.processId).Result;
                while (!cancellationToken.IsCancellationRequested && running)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Waits on the token's handle rather than sleeping, so cancellation ends the
                    // five-second pause early and then throws OperationCanceledException.
                    cancellationToken.WaitHandle.WaitOne(5000);

                    if (cancellationToken.IsCancellationRequested)
                        cancellationToken.ThrowIfCancellationRequested();

                    running = RemoteExecutions.IsProcessRunning(this.processId).Result;
                }

                if (!cancellationToken.IsCancellationRequested)
                    this.RaiseResult(RemoteExecutions.GetProcessResult(this.processId).Result);
            }
            /// <summary>
            /// Once the process has ended, passes on its output and error lines, its exit code and
            /// the exit.
            /// </summary>
            private void RaiseResult(Tuple<int?, string[], string[]> result)
            {
                foreach (var line in result.Item2)
                    this.OutputDataReceived?.Invoke(this, new ProcessDataReceivedEventArgs(line));
                foreach (var line in result.Item3)
                    this.ErrorDataReceived?.Invoke(this, new ProcessDataReceivedEventArgs(line));
                this.ExitCode = result.Item1;
                this.Exited?.Invoke(this, EventArgs.Empty);
            }
            public void Start()
            {
                // A null agent means Dispose has already run.
                if (this.agent == null)
                    throw new ObjectDisposedException(nameof(IRemoteProcess));
                if (this.processId != Guid.Empty)
                    throw new InvalidOperationException("Process already started.");

                var httpContent = new StartProcessHttpContent(this.psi);
                // Blocks until the start request finishes. A null result leaves the id empty, so
                // Start may be called again. A result that is not a Guid throws
                // InvalidCastException when unboxed.
                var processId = this.agent.InvokeMethodAsync(httpContent).Result;
                if (processId != null)
                {
                    this.processId = (Guid)processId;
                }
            }
            public void Terminate()
            {
                if (this.processId != Guid.Empty)
                {
                    try
                    {
                        RemoteExecutions.TerminateProcess(this.processId).Wait();
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // Logs only when the agent has a logger; the exception is swallowed either
                        // way, so Terminate does not pass it on.
                        this.agent.Logger?.WriteException(ex);
                        // ignore any error
                        // thrown when the process has already terminated
                    }
                }
            }

            public void Dispose()
            {
                // Terminates while the agent reference is still set, so errors can be logged.
                // Clearing the reference afterwards makes a later Start throw
                // ObjectDisposedException.
                this.Terminate();
                this.agent = null;
            }
        }
    }
}
