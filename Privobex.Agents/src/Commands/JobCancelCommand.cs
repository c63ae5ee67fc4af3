/*
 * Agent command for cancelling a job. It writes and reads no data, not even JobId, and
 * ExecuteAsync always throws, so running it as a plain messenger command fails.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.JobCancel)]
    internal sealed class JobCancelCommand : AgentCommand
    {
      public Guid JobId { get; set; }

      public override Task ExecuteAsync()
      {
        throw new InvalidOperationException("CancelJobCommand can only be used within a session, not over the messenger.");
      }

      protected override void Serialize(Stream stream)
      {
      }

      protected override void Deserialize(Stream stream)
      {
      }
    }
}
