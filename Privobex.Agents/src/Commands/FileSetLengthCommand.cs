/*
 * Agent command that sets the length of the file behind an open channel id. The request writes the
 * id as a string and then the length as an Int64, and Deserialize reads them back in that order.
 * The work is done synchronously and an already finished task is returned.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.IO;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.FileSetLength)]
    internal sealed class FileSetLengthCommand : AgentCommand
    {
      public Guid FileId { get; set; }

      public long Length { get; set; }

      public override Task ExecuteAsync()
      {
        LocalFileChannels.SetLength(this.FileId, this.Length);
        return Task.FromResult<object>(null);
      }

      protected override void Serialize(Stream stream)
      {
        BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
        binaryWriter.Write(this.FileId.ToString());
        binaryWriter.Write(this.Length);
      }

      protected override void Deserialize(Stream stream)
      {
        this.FileId = Guid.Parse(new BinaryReader(stream, Encoding.UTF8).ReadString());
        BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8);
        this.Length = binaryReader.ReadInt64();
      }
    }
}
