/*
 * Agent command that reads up to Length bytes at Offset from an open file channel and returns
 * them. It also holds the file data format shared with FileOpenCommand: one marker byte, 0 for
 * null or 1 for present, then the raw bytes with no length prefix. The reader relies on the
 * stream's end to know where the data stops, so the data must come last in a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.IO;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.FileRead)]
    internal sealed class FileReadCommand : AgentCommand<byte[]>
    {
      public Guid FileId { get; set; }

      public long Offset { get; set; }

      public int Length { get; set; }

      public override Task<byte[]> GetResponseAsync()
      {
        LocalFileChannels.Read(this.FileId, this.Offset, this.Length, out var data);
        return Task.FromResult(data);
      }

      protected override void Serialize(Stream stream)
      {
        BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
        binaryWriter.Write(this.FileId.ToString());
        binaryWriter.Write(this.Offset);
        binaryWriter.Write(this.Length);
      }

      protected override void Deserialize(Stream stream)
      {
        this.FileId = Guid.Parse(new BinaryReader(stream, Encoding.UTF8).ReadString());
        // Offset and Length follow the id on the same stream, in the order Serialize writes them.
        BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8);
        this.Offset = binaryReader.ReadInt64();
        this.Length = binaryReader.ReadInt32();
      }

      public override void SerializeResponse(Stream stream, byte[] result) => FileReadCommand.SerializeFileData(stream, result);

      public override byte[] DeserializeResponse(Stream stream) => FileReadCommand.DeserializeFileData(stream);

      /// <summary>
      /// A null array writes only the 0 marker. An empty array writes 1 and no bytes, so the reader
      /// gets an empty array back, not null.
      /// </summary>
      internal static void SerializeFileData(Stream stream, byte[] data)
      {
        if (data == null)
        {
          stream.WriteByte(0);
        }
        else
        {
          stream.WriteByte(1);
          stream.Write(data, 0, data.Length);
        }
      }

      /// <summary>
      /// Same format for a slice: only Count bytes starting at Offset are written, and a default
      /// segment, whose Array is null, is sent as null.
      /// </summary>
      internal static void SerializeFileData(Stream stream, ArraySegment<byte> data)
      {
        if (data.Array == null)
        {
          stream.WriteByte(0);
        }
        else
        {
          stream.WriteByte(1);
          stream.Write(data.Array, data.Offset, data.Count);
        }
      }

      /// <summary>
      /// Takes every byte after the marker up to the stream's Length, so the stream needs a known
      /// length. Example: a 10-byte message read from Position 1, after the marker, yields 9 bytes.
      /// </summary>
      internal static byte[] DeserializeFileData(Stream stream)
      {
        if (stream.ReadByte() == 0)
          return null;
        byte[] data = new byte[stream.Length - stream.Position];
        stream.Read(data, 0, data.Length);
        return data;
      }
    }
}
