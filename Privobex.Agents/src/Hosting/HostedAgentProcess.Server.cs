/*
 * The hosted agent's listener. The arguments are the loopback port to listen on and, optionally,
 * the id of a parent process whose exit stops the agent (0 for none) and the agent's root folder.
 * Each request is raised as a message, run as an agent command in the session the client names,
 * and answered in the record format that PrivobexAgentClientBase reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Commands;

namespace Privobex.Agents.Hosting
{
    partial class HostedAgentProcess
    {
        /// <summary>
        /// GetArgs fills this field. MessengerId holds the port as text, which
        /// AcceptConnectionsAsync parses.
        /// </summary>
        private static InputArgs inputArgs;
        private static string rootPath;
        /// <summary>
        /// HandleMessageAsync sets this for each request. Code awaited from that request's command
        /// sees its session, and concurrent requests each keep their own.
        /// </summary>
        private static readonly AsyncLocal<ServerSession> activeSession = new AsyncLocal<ServerSession>();
        /// <summary>
        /// This is the per-request callback that writes a job's output into the response as it is
        /// produced. ExecuteJobAsync picks it up.
        /// </summary>
        private static readonly AsyncLocal<Action<byte[]>> jobOutput = new AsyncLocal<Action<byte[]>>();
        /// <summary>
        /// Sessions are keyed by the GUID in the client's session header. Each is created on its
        /// first request and kept.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ServerSession> sessions = new ConcurrentDictionary<Guid, ServerSession>();
        private HttpListener listener;

        internal static AgentInstance Instance { get; } = new AgentInstance(new HostedAgentProcess());

        internal bool Stopping { get; private set; }

        /// <summary>
        /// The agent's root folder: the third argument, or Privobex under the temp folder.
        /// </summary>
        internal static string GetPath() => rootPath ?? Path.Combine(Path.GetTempPath(), "Privobex");

        /// <summary>
        /// Only the port is required. A parent id that is not a number makes int.Parse throw
        /// FormatException, and args[1] is not checked further.
        /// </summary>
        private static void GetArgs(string[] args)
        {
            if (args.Length < 1)
                throw new ArgumentException("Usage: <port> [parent process id] [root folder]");
            rootPath = args.Length > 2 ? args[2] : null;
            inputArgs = new InputArgs
            {
                MessengerId = args[0],
                ParentProcessId = args.Length > 1 ? int.Parse(args[1]) : 0,
                ExtensionsPath = ExtensionsPath,
                ExtensionsTempPath = ExtensionsTempPath,
                TempPath = TempPath
            };
            // These create the extensions and temp folders, if missing, before any request can
            // need them.
            Directory.CreateDirectory(inputArgs.ExtensionsPath);
            Directory.CreateDirectory(inputArgs.TempPath);
        }

        private static async Task AcceptConnectionsAsync()
        {
            var process = Instance.Process;
            process.listener = new HttpListener();
            // The listener binds only the loopback address. A non-numeric port throws here, before
            // Start.
            process.listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(inputArgs.MessengerId) + "/");
            process.listener.Start();
            if (inputArgs.ParentProcessId != 0)
            {
                // GetProcessById throws if no process has that id, so the parent must still be
                // running when the agent starts.
                var parent = Process.GetProcessById(inputArgs.ParentProcessId);
                parent.EnableRaisingEvents = true;
                // When the parent exits, the agent stops and ends its own process.
                parent.Exited += (s, e) =>
                {
                    process.Stop();
                    Environment.Exit(0);
                };
            }

            while (!process.Stopping)
            {
                HttpListenerContext context;
                try
                {
                    context = await process.listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (process.Stopping)
                {
                    return;
                }

                // Each request is handed to Messenger_MessageReceived, and the loop goes back to
                // accept the next one.
                process.Messenger_MessageReceived(process, new MessageReceivedEventArgs(context));
            }
        }

        private async Task HandleMessageAsync(MessageReceivedEventArgs e)
        {
            var response = e.Context.Response;
            // Chunked encoding is used because job output frames can be sent before the final
            // reply and the total length is unknown.
            response.SendChunked = true;
            var writer = new BinaryWriter(response.OutputStream);
            // The final reply is one status byte followed by the result. It starts as 0 for
            // success and is rebuilt with 1 on failure.
            var reply = new MemoryStream();
            reply.WriteByte(0);
            try
            {
                var body = new MemoryStream();
                // The whole body is copied into memory. This lets the job id of a cancel command
                // be read from it after the command itself.
                await e.Context.Request.InputStream.CopyToAsync(body).ConfigureAwait(false);
                body.Position = 0;
                var command = AgentCommand.Read(body);
                // A missing session header makes Guid.Parse throw. That exception is sent back as
                // an error reply. An unknown id starts a new session.
                var session = this.sessions.GetOrAdd(Guid.Parse(e.Context.Request.Headers[PrivobexAgentClientBase.SessionHeader]), id => new ServerSession());
                activeSession.Value = session;
                jobOutput.Value = data =>
                {
                    // Job output can arrive from other threads. The lock keeps each frame (byte 2,
                    // Int32 length, data) whole and apart from the final reply.
                    lock (writer)
                    {
                        writer.Write((byte)2);
                        writer.Write(data.Length);
                        writer.Write(data);
                        writer.Flush();
                    }
                };

                // A cancel carries its job id after the command, as a UTF-8 string. It runs
                // through the session's operations client, so it reaches only this session's jobs.
                if (command is JobCancelCommand cancel)
                {
                    cancel.JobId = Guid.Parse(new BinaryReader(body, Encoding.UTF8).ReadString());
                    await session.OperationsClient.ExecuteCommandAsync(cancel).ConfigureAwait(false);
                }
                else
                {
                    // Commands with a result serialize it into the reply after the status byte.
                    // Others add nothing.
                    await command.RunAsync(reply).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Any partial result written before the failure is discarded, and the status
                // becomes 1.
                reply.SetLength(0);
                reply.WriteByte(1);
                try
                {
                    RemoteMethodSerializer.SerializeResponse(reply, ex);
                }
                catch (Exception)
                {
                    // This branch covers an exception that cannot be serialized. The status byte
                    // is kept, and a plain Exception with the type name and message is written
                    // instead.
                    reply.SetLength(1);
                    RemoteMethodSerializer.SerializeResponse(reply, new Exception(ex.GetType().FullName + ": " + ex.Message));
                }
            }

            try
            {
                // The final reply goes under the same lock as the job output frames, so it follows
                // them. Close ends the chunked response.
                lock (writer)
                    writer.Write(reply.ToArray());
                response.Close();
            }
            catch (Exception ex)
            {
                // A failure while replying, for example when the client has gone, is only traced.
                Trace.TraceError(ex.ToString());
            }
        }

        internal sealed class AgentInstance
        {
            public AgentInstance(HostedAgentProcess process) => this.Process = process;

            public HostedAgentProcess Process { get; }

            public IRemoteMethodExecuter Instance { get; } = new LocalMethodExecuter();

            /// <summary>
            /// The session of the request being handled, or a new one that is not kept when the
            /// call comes from outside a request.
            /// </summary>
            public ServerSession ActiveSessionOrDefault => activeSession.Value ?? new ServerSession();

            /// <summary>
            /// This returns a snapshot of the session ids at the time of the call.
            /// </summary>
            public IReadOnlyCollection<Guid> GetSessions() => this.Process.sessions.Keys.ToArray();
        }

        /// <summary>
        /// A session tracks the cancellation source of each job it is running, by job id.
        /// </summary>
        internal sealed class ServerSession
        {
            private readonly ConcurrentDictionary<Guid, CancellationTokenSource> jobs = new ConcurrentDictionary<Guid, CancellationTokenSource>();

            public ServerSession() => this.OperationsClient = new SessionOperationsClient(this);

            public SessionOperationsClient OperationsClient { get; }

            public async Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken)
            {
                using (var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // The indexer replaces any earlier entry under the same job id.
                    this.jobs[job.JobId] = source;
                    try
                    {
                        // Outside a request there is no output callback, so the job's output is
                        // discarded.
                        var context = new RemoteJobExecutionContext { JobId = job.JobId, WriteToStream = jobOutput.Value ?? (d => { }) };
                        return await job.Executer.ExecuteAsync(job, context, source.Token).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The entry is removed in finally, so a cancel arriving after the job ends
                        // finds nothing.
                        this.jobs.TryRemove(job.JobId, out _);
                    }
                }
            }

            internal sealed class SessionOperationsClient
            {
                private readonly ServerSession session;

                public SessionOperationsClient(ServerSession session) => this.session = session;

                /// <summary>
                /// A job cancel stops the job with its id, or every job of the session when the id
                /// is empty; any other command runs as it would over the messenger.
                /// </summary>
                public Task ExecuteCommandAsync(AgentCommand command)
                {
                    if (!(command is JobCancelCommand cancel))
                        return command.ExecuteAsync();
                    // An empty job id cancels every running job of the session. An unmatched id
                    // cancels none.
                    foreach (var job in this.session.jobs.Where(j => cancel.JobId == Guid.Empty || j.Key == cancel.JobId))
                        job.Value.Cancel();
                    // Cancelling is immediate, so an already completed task is returned.
                    return Task.FromResult<object>(null);
                }
            }
        }
    }

    internal sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(HttpListenerContext context) => this.Context = context;

        public HttpListenerContext Context { get; }
    }
}
