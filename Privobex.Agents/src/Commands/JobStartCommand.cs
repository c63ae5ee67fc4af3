/*
 * Agent command that starts a job in the process's active session and returns the job's result.
 * Both the job and the result travel as an AgentObjectReferenceCollection holding one object,
 * which is read back as the collection's first object once references are resolved. Cancel signals
 * the command's own token, and that same token is passed to the session that runs the job.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Hosting;
using Privobex.Agents.Reflection;
using System.Diagnostics;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.JobStart)]
    internal sealed class JobStartCommand : AgentCommand<object>
    {
      public RemoteJob Job { get; set; }

      public override Task<object> GetResponseAsync()
      {
        if (this.Job == null)
          throw new ArgumentNullException("Job");
        try
        {
          return HostedAgentProcess.Instance.ActiveSessionOrDefault.ExecuteJobAsync(this.Job, this.CancellationTokenSource.Token);
        }
        catch (AggregateException ex)
        {
          // An AggregateException thrown during the call becomes a faulted task that holds only
          // its first inner exception, so callers see the failure when they await the task rather
          // than at the call itself.
          var completion = new TaskCompletionSource<object>();
          completion.SetException(ex.InnerException);
          return completion.Task;
        }
      }

      public override void Cancel()
      {
        // A repeated Cancel returns at once. Any exception thrown while cancelling, for example by
        // a registered callback, is traced instead of passed on.
        if (this.CancellationTokenSource.IsCancellationRequested)
          return;
        try
        {
          this.CancellationTokenSource.Cancel();
        }
        catch (Exception ex)
        {
          Trace.TraceError(ex.ToString());
        }
      }

      protected override void Serialize(Stream stream)
      {
        AgentObjectReferenceCollection referenceCollection = new AgentObjectReferenceCollection(null);
        referenceCollection.Add(this.Job);
        referenceCollection.SerializeToStream(stream);
      }

      protected override void Deserialize(Stream stream)
      {
        AgentObjectReferenceCollection referenceCollection = new AgentObjectReferenceCollection(null);
        referenceCollection.LoadFromStream(stream);
        referenceCollection.ResolveObjectReferences();
        this.Job = (RemoteJob) referenceCollection.Objects[0];
      }

      public override void SerializeResponse(Stream stream, object result)
      {
        AgentObjectReferenceCollection referenceCollection = new AgentObjectReferenceCollection(null);
        referenceCollection.Add(result);
        referenceCollection.SerializeToStream(stream);
      }

      public override object DeserializeResponse(Stream stream)
      {
        AgentObjectReferenceCollection referenceCollection = new AgentObjectReferenceCollection(null);
        referenceCollection.LoadFromStream(stream);
        referenceCollection.ResolveObjectReferences();
        return referenceCollection.Objects[0];
      }
    }
}
