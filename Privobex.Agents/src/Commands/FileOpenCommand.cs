/*
 * Agent command that opens a local file and returns a channel id, a long value and a first block
 * of data. The request carries the path and the three FileMode, FileAccess and FileShare enums as
 * Int32 values. The reply holds the id as a string and the long, then the data in
 * FileReadCommand's marker format. The open runs synchronously inside GetResponseAsync.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.IO;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.FileOpen)]
    internal sealed class FileOpenCommand : AgentCommand<Tuple<Guid, long, byte[]>>
    {
      public string FileName { get; set; }

      public System.IO.FileMode FileMode { get; set; }

      public System.IO.FileAccess FileAccess { get; set; }

      public System.IO.FileShare FileShare { get; set; }

      public override Task<Tuple<Guid, long, byte[]>> GetResponseAsync()
      {
        LocalFileChannels.Open(this.FileName, this.FileMode, this.FileAccess, this.FileShare, out var tuple);
        return Task.FromResult(tuple);
      }

      public override void SerializeResponse(Stream stream, Tuple<Guid, long, byte[]> result)
      {
        BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
        binaryWriter.Write(result.Item1.ToString());
        binaryWriter.Write(result.Item2);
        // The data must be written last, because DeserializeFileData reads everything up to the
        // end of the stream.
        FileReadCommand.SerializeFileData(stream, result.Item3);
      }

      public override Tuple<Guid, long, byte[]> DeserializeResponse(Stream stream)
      {
        BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8);
        Guid fileId = Guid.Parse(binaryReader.ReadString());
        // Arguments are evaluated left to right, so the Int64 is read before the trailing file
        // data.
        return new Tuple<Guid, long, byte[]>(fileId, binaryReader.ReadInt64(), FileReadCommand.DeserializeFileData(stream));
      }

      protected override void Serialize(Stream stream)
      {
        BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
        binaryWriter.Write(this.FileName);
        binaryWriter.Write((int) this.FileMode);
        binaryWriter.Write((int) this.FileAccess);
        binaryWriter.Write((int) this.FileShare);
      }

      /// <summary>
      /// Reads the fields in the same order that Serialize writes them, and casts each integer back
      /// to its enum.
      /// </summary>
      protected override void Deserialize(Stream stream)
      {
        BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8);
        this.FileName = binaryReader.ReadString();
        this.FileMode = (System.IO.FileMode) binaryReader.ReadInt32();
        this.FileAccess = (System.IO.FileAccess) binaryReader.ReadInt32();
        this.FileShare = (System.IO.FileShare) binaryReader.ReadInt32();
      }
    }
}
