/*
 * A unit of work that is sent to an agent and run there by its executer. Data the job writes out
 * while it runs comes back to the caller's executer, and the result is returned when it ends. A
 * job and its result are written in JobStartCommand's format: a one-object reference collection.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Commands;

namespace Privobex.Agents
{
    [Serializable]
    public abstract class RemoteJob
    {
        public Guid JobId { get; set; } = Guid.NewGuid();

        public abstract RemoteJobExecuter Executer { get; }
    }

    public abstract class RemoteJobExecuter
    {
        public abstract Task<object> ExecuteAsync(RemoteJob job, RemoteJobExecutionContext context, CancellationToken cancellationToken);

        public virtual void HandleResponseData(RemoteJob job, Stream data)
        {
        }
    }

    public sealed class RemoteJobExecutionContext
    {
        public Guid JobId { get; set; }
        public Action<byte[]> WriteToStream { get; set; }
    }

    internal static class RemoteJobSerializer
    {
        public static void SerializeJob(RemoteJob job, Stream stream) => SerializeResult(job, stream);

        public static RemoteJob DeserializeJob(Stream stream) => (RemoteJob)DeserializeResult(stream);

        public static void SerializeResult(object result, Stream stream) => new JobStartCommand().SerializeResponse(stream, result);

        public static object DeserializeResult(Stream stream) => new JobStartCommand().DeserializeResponse(stream);
    }
}
