/*
 * A process started on this machine. The agent also keeps the processes it starts for its clients
 * here, by id, with their output, so that they can be checked, read and terminated later.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    /// <summary>
    /// This type is serializable so it can travel as the argument of the start-process call that
    /// StartProcessHttpContent builds.
    /// </summary>
    [Serializable]
    public sealed class RemoteProcessStartInfo
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    public sealed class ProcessDataReceivedEventArgs : EventArgs
    {
        public ProcessDataReceivedEventArgs(string data) => this.Data = data;

        public string Data { get; }
    }

    public sealed class LocalProcess : IRemoteProcess
    {
        /// <summary>
        /// Processes started for clients are kept here by the id StartNew returns. IsRunning,
        /// GetResult and Terminate look them up there.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, Started> started = new ConcurrentDictionary<Guid, Started>();
        private readonly Process process;
        /// <summary>
        /// This completes once the process has exited and its exit code is stored. WaitAsync and
        /// Terminate check it.
        /// </summary>
        private readonly TaskCompletionSource<object> exited = new TaskCompletionSource<object>();

        public LocalProcess(RemoteProcessStartInfo startInfo)
        {
            // Output redirection needs UseShellExecute off. Null arguments and a null working
            // directory become empty strings; an empty working directory leaves it unset.
            this.process = new Process
            {
                StartInfo = new ProcessStartInfo(startInfo.FileName, startInfo.Arguments ?? string.Empty)
                {
                    WorkingDirectory = startInfo.WorkingDirectory ?? string.Empty,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                },
                EnableRaisingEvents = true
            };
            // Null Data marks the end of a stream and is not raised as a line.
            this.process.OutputDataReceived += (s, e) => { if (e.Data != null) this.OutputDataReceived?.Invoke(this, new ProcessDataReceivedEventArgs(e.Data)); };
            this.process.ErrorDataReceived += (s, e) => { if (e.Data != null) this.ErrorDataReceived?.Invoke(this, new ProcessDataReceivedEventArgs(e.Data)); };
        }

        public event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;
        public event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;
        public event EventHandler Exited;

        /// <summary>
        /// ExitCode stays null until the process has exited.
        /// </summary>
        public int? ExitCode { get; private set; }

        public void Start()
        {
            this.process.Start();
            // Asynchronous line reading can only begin after Start.
            this.process.BeginOutputReadLine();
            this.process.BeginErrorReadLine();
            Task.Run(() =>
            {
                // WaitForExit with no timeout also waits for the redirected output to be read.
                this.process.WaitForExit();
                this.ExitCode = this.process.ExitCode;
                this.Exited?.Invoke(this, EventArgs.Empty);
                // ExitCode is stored before Exited is raised and the task completes, so every
                // observer sees it.
                this.exited.TrySetResult(null);
            });
        }

        public async Task WaitAsync(CancellationToken cancellationToken)
        {
            // Cancelling the token cancels the shared completion source, so the await throws
            // TaskCanceledException.
            using (cancellationToken.Register(() => this.exited.TrySetCanceled()))
                await this.exited.Task.ConfigureAwait(false);
        }

        public void Wait(CancellationToken cancellationToken) => this.WaitAsync(cancellationToken).GetAwaiter().GetResult();

        public void Terminate()
        {
            // Only a process that has not been seen to exit is killed.
            if (!this.exited.Task.IsCompleted)
                this.process.Kill();
        }

        public void Dispose()
        {
            // Disposing kills a process that is still running.
            this.Terminate();
            this.process.Dispose();
        }

        /// <summary>
        /// Starts a process for a client and keeps its output and error lines until the client
        /// reads them with GetResult.
        /// </summary>
        internal static Guid StartNew(RemoteProcessStartInfo startInfo)
        {
            // The queue handlers are attached before Start, so no line is missed.
            var entry = new Started(new LocalProcess(startInfo));
            entry.Process.OutputDataReceived += (s, e) => entry.Output.Enqueue(e.Data);
            entry.Process.ErrorDataReceived += (s, e) => entry.Errors.Enqueue(e.Data);
            entry.Process.Start();
            var id = Guid.NewGuid();
            // The entry is stored only after Start succeeds, so a process that fails to start
            // leaves no entry.
            started[id] = entry;
            return id;
        }

        /// <summary>
        /// An unknown id reports false.
        /// </summary>
        internal static bool IsRunning(Guid processId) => started.TryGetValue(processId, out var entry) && !entry.Process.exited.Task.IsCompleted;

        internal static Tuple<int?, string[], string[]> GetResult(Guid processId)
        {
            // An unknown id throws KeyNotFoundException. The lines are a snapshot, and the exit
            // code is null while the process still runs.
            var entry = started[processId];
            return Tuple.Create(entry.Process.ExitCode, entry.Output.ToArray(), entry.Errors.ToArray());
        }

        internal static void Terminate(Guid processId)
        {
            // An unknown id is ignored.
            if (started.TryGetValue(processId, out var entry))
                entry.Process.Terminate();
        }

        private sealed class Started
        {
            public Started(LocalProcess process) => this.Process = process;

            public LocalProcess Process { get; }
            public ConcurrentQueue<string> Output { get; } = new ConcurrentQueue<string>();
            public ConcurrentQueue<string> Errors { get; } = new ConcurrentQueue<string>();
        }
    }
}
