/*
 * Agent command that closes a file channel opened earlier, looked up by its id. The id travels in
 * its string form, written and read with UTF-8 binary writers, and the work finishes synchronously
 * with a task that is already complete.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.IO;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.FileClose)]
    internal sealed class FileCloseCommand : AgentCommand
    {
      public Guid FileId { get; set; }

      public override Task ExecuteAsync()
      {
        LocalFileChannels.Close(this.FileId);
        return Task.FromResult<object>(null);
      }

      protected override void Serialize(Stream stream)
      {
        new BinaryWriter(stream, Encoding.UTF8).Write(this.FileId.ToString());
      }

      protected override void Deserialize(Stream stream)
      {
        this.FileId = Guid.Parse(new BinaryReader(stream, Encoding.UTF8).ReadString());
      }
    }
}
