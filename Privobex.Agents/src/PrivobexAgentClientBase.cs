/*
 * Sends agent commands over HTTP to a hosted agent listening on a loopback address, and reads the
 * reply. A reply is a series of records: 2 is a block of job data, followed by its Int32 length
 * and bytes; 0 is the command's response and 1 a serialized exception, each running to the end of
 * the reply. Every request names the client's session, so the agent keeps its jobs apart.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Commands;
using Privobex.Diagnostics;

namespace Privobex.Agents
{
    public abstract class PrivobexAgentClientBase : IDisposable
    {
        internal const string SessionHeader = "X-Privobex-Session";
        /// <summary>
        /// An infinite timeout keeps a long-running command or job from being cut off by
        /// HttpClient's default 100-second limit, because the reply only ends when the work does.
        /// </summary>
        private readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Uri address;

        protected PrivobexAgentClientBase(Uri address)
        {
            this.address = address ?? throw new ArgumentNullException(nameof(address));
            // Each new client replaces the static RemoteExecutions.Client, so those static helpers
            // always talk through the client constructed last.
            RemoteExecutions.Client = this;
        }

        /// <summary>
        /// A new id is generated per instance and sent on every request, so two clients never share
        /// a session.
        /// </summary>
        public Guid SessionId { get; } = Guid.NewGuid();

        public ILogger Logger { get; set; }

        public T GetService<T>() where T : class
        {
            // A fresh RemoteMethodExecuter wraps this client on every request. The cast throws
            // InvalidCastException unless the concrete client implements IRemoteMethodExecuter.
            if (typeof(T) == typeof(RemoteMethodExecuter))
                return (T)(object)new RemoteMethodExecuter((IRemoteMethodExecuter)this);
            // For any other service the client itself is returned if it implements T; otherwise
            // null, which As turns into NotSupportedException.
            return this as T;
        }

        public T As<T>() where T : class => this.GetService<T>() ?? throw new NotSupportedException(typeof(T).Name + " is not supported by this agent.");

        internal Task<object> ExecuteCommandAsync(AgentCommand command) => this.InvokeMethodAsync(new AgentCommandHttpContent(command));

        /// <summary>
        /// Runs the given method against the given agent and casts its untyped result to T. A wrong
        /// T fails with InvalidCastException after the call completes.
        /// </summary>
        internal async Task<T> InvokeMethodAsync<T>(Func<PrivobexAgentClientBase, Task<object>> method, PrivobexAgentClientBase agent)
            => (T)await method(agent).ConfigureAwait(false);

        /// <summary>
        /// The three overloads differ only in whether data blocks are delivered and whether an
        /// agent-side cancellation is thrown. The defaults are no data callback and throwing.
        /// </summary>
        internal Task<object> InvokeMethodAsync(HttpContent content) => this.InvokeMethodAsync(content, null, true);

        internal Task<object> InvokeMethodAsync(HttpContent content, Action<Stream> dataReceived) => this.InvokeMethodAsync(content, dataReceived, true);

        internal Task<object> InvokeMethodAsync(HttpContent content, bool throwCancelled) => this.InvokeMethodAsync(content, null, throwCancelled);

        private async Task<object> InvokeMethodAsync(HttpContent content, Action<Stream> dataReceived, bool throwCancelled)
        {
            // The content must be an AgentCommandHttpContent, because its Command parses the final
            // response.
            var command = ((AgentCommandHttpContent)content).Command;
            using (var request = new HttpRequestMessage(HttpMethod.Post, this.address) { Content = content })
            {
                request.Headers.Add(SessionHeader, this.SessionId.ToString());
                // ResponseHeadersRead returns once headers arrive, so data blocks can be read and
                // handed to dataReceived while the agent is still working.
                using (var response = await this.http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    // BinaryReader reads the block length as a little-endian Int32.
                    var reader = new BinaryReader(stream);
                    int kind;
                    // Each record of kind 2 is consumed here. For example the bytes 2, 05 00 00
                    // 00, then five bytes, then 0, deliver a five-byte MemoryStream to
                    // dataReceived, and the loop stops at kind 0. With no callback the bytes are
                    // still read and dropped.
                    while ((kind = stream.ReadByte()) == 2)
                        dataReceived?.Invoke(new MemoryStream(reader.ReadBytes(reader.ReadInt32())));

                    // Everything after the last data block is buffered in memory and rewound so
                    // the response or exception parser starts at its first byte.
                    var rest = new MemoryStream();
                    await stream.CopyToAsync(rest).ConfigureAwait(false);
                    rest.Position = 0;
                    if (kind == 0)
                        return command.ReadResponse(rest);
                    // A stream that ends before any final record gives kind -1 from ReadByte. That
                    // value, like any other unknown kind, lands here.
                    if (kind != 1)
                        throw new InvalidDataException("The agent closed the connection without a reply.");

                    var error = (Exception)RemoteMethodSerializer.DeserializeResponse(rest);
                    // With throwCancelled false, a cancellation raised on the agent becomes a null
                    // result. Every other exception is rethrown to the caller.
                    if (error is OperationCanceledException && !throwCancelled)
                        return null;
                    throw error;
                }
            }
        }

        /// <summary>
        /// Disposing releases the HttpClient. Any request still in flight on it is then aborted.
        /// </summary>
        public void Dispose() => this.http.Dispose();
    }

    /// <summary>
    /// Calls made for a client through the agent connection that was opened last.
    /// </summary>
    internal static class RemoteExecutions
    {
        internal static PrivobexAgentClientBase Client;

        /// <summary>
        /// The command's untyped reply is cast to the tuple, so a reply of any other shape throws
        /// InvalidCastException.
        /// </summary>
        public static async Task<Tuple<Guid, long, byte[]>> OpenFile(string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
            => (Tuple<Guid, long, byte[]>)await Client.ExecuteCommandAsync(new FileOpenCommand { FileName = fileName, FileMode = fileMode, FileAccess = fileAccess, FileShare = fileShare }).ConfigureAwait(false);

        /// <summary>
        /// This and the next two helpers run LocalProcess methods through a method executer on the
        /// current Client, keyed by the process's Guid.
        /// </summary>
        public static Task<bool> IsProcessRunning(Guid processId)
            => Client.As<RemoteMethodExecuter>().CallMethodAsync<bool>((Func<Guid, bool>)LocalProcess.IsRunning, processId);

        public static Task<Tuple<int?, string[], string[]>> GetProcessResult(Guid processId)
            => Client.As<RemoteMethodExecuter>().CallMethodAsync<Tuple<int?, string[], string[]>>((Func<Guid, Tuple<int?, string[], string[]>>)LocalProcess.GetResult, processId);

        public static Task TerminateProcess(Guid processId)
            => Client.As<RemoteMethodExecuter>().CallMethodAsync((Action<Guid>)LocalProcess.Terminate, processId);
    }

    /// <summary>
    /// The agent-side work behind the client's status and path requests.
    /// </summary>
    internal static class AgentMethods
    {
        /// <summary>
        /// Sends GetStatusCommand and returns its reply untyped; callers cast it through
        /// InvokeMethodAsync&lt;T&gt;.
        /// </summary>
        public static Task<object> GetAgentVersion(PrivobexAgentClientBase agent) => agent.ExecuteCommandAsync(new GetStatusCommand());

        public static Task<object> GetTempPath(PrivobexAgentClientBase agent) => agent.ExecuteCommandAsync(new GetTempPathCommand());

        /// <summary>
        /// Sends the MethodInfo of HostedAgentProcess.GetPath with no instance and no arguments, so
        /// the path is computed wherever the agent runs that method.
        /// </summary>
        public static Task<object> GetAgentRootPath(PrivobexAgentClientBase agent)
            => agent.InvokeMethodAsync(new MethodCallHttpContent(((Func<string>)Hosting.HostedAgentProcess.GetPath).Method, null, null));
    }

    internal static class AgentLoggerExtensions
    {
        /// <summary>
        /// ToString of an exception includes its type, message, inner exceptions and stack trace,
        /// all logged as one error entry.
        /// </summary>
        public static void WriteException(this ILogger logger, Exception ex) => logger.LogError(ex.ToString());
    }

    internal static class Util
    {
        public static string GetVersionString(Assembly assembly) => assembly.GetName().Version.ToString();
    }
}
