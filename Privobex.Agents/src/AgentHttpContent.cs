/*
 * Request bodies sent to the agent: each one is an agent command written as its code and body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.Commands;

namespace Privobex.Agents
{
    internal class AgentCommandHttpContent : HttpContent
    {
        private byte[] body;

        public AgentCommandHttpContent(AgentCommand command) => this.Command = command;

        public AgentCommand Command { get; }

        protected virtual void WriteBody(Stream stream) => this.Command.Write(stream);

        /// <summary>
        /// The body is built once, so the request can give its length rather than be sent in chunks.
        /// </summary>
        private byte[] Body
        {
            get
            {
                if (this.body == null)
                {
                    var buffer = new MemoryStream();
                    this.WriteBody(buffer);
                    this.body = buffer.ToArray();
                }

                return this.body;
            }
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context) => stream.WriteAsync(this.Body, 0, this.Body.Length);

        protected override bool TryComputeLength(out long length)
        {
            length = this.Body.Length;
            return true;
        }
    }

    internal sealed class MethodCallHttpContent : AgentCommandHttpContent
    {
        public MethodCallHttpContent(MethodBase method, object targetObject, object[] arguments)
            : base(new InvokeMethodCommand { Method = method, TargetObject = targetObject, Arguments = arguments })
        {
        }
    }

    internal sealed class StartProcessHttpContent : AgentCommandHttpContent
    {
        public StartProcessHttpContent(RemoteProcessStartInfo startInfo)
            : base(new InvokeMethodCommand { Method = ((Func<RemoteProcessStartInfo, Guid>)LocalProcess.StartNew).Method, Arguments = new object[] { startInfo } })
        {
        }
    }

    internal sealed class ExecuteJobHttpContent : AgentCommandHttpContent
    {
        private readonly byte[] job;

        public ExecuteJobHttpContent(byte[] job) : base(new JobStartCommand()) => this.job = job;

        protected override void WriteBody(Stream stream)
        {
            new BinaryWriter(stream).Write(this.Command.Code);
            stream.Write(this.job, 0, this.job.Length);
        }
    }

    /// <summary>
    /// JobCancelCommand carries no data of its own, so the job id follows it as a string.
    /// </summary>
    internal sealed class CancelJobHttpContent : AgentCommandHttpContent
    {
        private readonly Guid jobId;

        public CancelJobHttpContent(Guid jobId) : base(new JobCancelCommand()) => this.jobId = jobId;

        protected override void WriteBody(Stream stream)
        {
            base.WriteBody(stream);
            new BinaryWriter(stream, Encoding.UTF8).Write(this.jobId.ToString());
        }
    }
}
