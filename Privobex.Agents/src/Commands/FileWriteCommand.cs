/*
 * Agent command that writes a block of bytes into an open file channel at a given offset. The
 * request writes the id, the offset, an Int32 byte count and then the bytes. The count lets
 * Deserialize check the size against the message before it allocates anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.IO;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.FileWrite)]
    internal sealed class FileWriteCommand : AgentCommand
    {
      public Guid FileId { get; set; }

      public long Offset { get; set; }

      public ArraySegment<byte> Data { get; set; }

      public override Task ExecuteAsync()
      {
        LocalFileChannels.Write(this.FileId, this.Offset, this.Data);
        return Task.FromResult<object>(null);
      }

      protected override void Serialize(Stream stream)
      {
        BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
        binaryWriter.Write(this.FileId.ToString());
        binaryWriter.Write(this.Offset);
        binaryWriter.Write(this.Data.Count);
        stream.Write(this.Data.Array, this.Data.Offset, this.Data.Count);
      }

      protected override void Deserialize(Stream stream)
      {
        this.FileId = Guid.Parse(new BinaryReader(stream, Encoding.UTF8).ReadString());
        BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8);
        this.Offset = binaryReader.ReadInt64();
        int count = binaryReader.ReadInt32();
        // Rejects a negative count or one larger than what is left of the message. For example, a
        // count of 100 with 60 bytes left throws, so the buffer can never be larger than the
        // remaining message.
        if (count < 0 || count > stream.Length - stream.Position)
          throw new InvalidDataException("The data length does not match the message size.");
        byte[] data = new byte[count];
        stream.Read(data, 0, count);
        this.Data = new ArraySegment<byte>(data);
      }
    }
}
