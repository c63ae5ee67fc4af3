/*
 * Runs a job inside the current process but still puts it through the job serializer. The job is
 * serialized and deserialized before it runs, and its result is serialized and deserialized before
 * it is returned. Data the running job writes out goes to the executer of the job the caller
 * passed in.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    /// <summary>
    /// Executes a <see cref="RemoteJob"/> locally in the process.
    /// </summary>
    [Undisclosed]
    public sealed class LocalJobExecuter : IRemoteJobExecuter
    {
        public async Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken)
        {
            // Makes the method continue asynchronously, so the caller gets a Task back before any
            // serialization runs.
            await Task.Yield();

            RemoteJob localJob;
            using (var stream = new MemoryStream())
            {
                RemoteJobSerializer.SerializeJob(job, stream);
                stream.Position = 0;
                localJob = RemoteJobSerializer.DeserializeJob(stream);
            }

            var result = await localJob.Executer.ExecuteAsync(
                localJob,
                new RemoteJobExecutionContext { JobId = localJob.JobId, WriteToStream = d => job.Executer.HandleResponseData(job, new MemoryStream(d)) },
                cancellationToken
            ).ConfigureAwait(false);

            using (var stream = new MemoryStream())
            {
                RemoteJobSerializer.SerializeResult(result, stream);
                stream.Position = 0;
                result = RemoteJobSerializer.DeserializeResult(stream);
            }

            return result;
        }
    }
}
