/*
 * Open files on the agent's side, each reached by the channel id that Open hands out. The file
 * commands read, write, resize and close a file through its id.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Privobex.Agents.IO
{
    /// <summary>
    /// The channel table is static and shared by every session. Each open file gets a fresh GUID
    /// that stays valid until Close.
    /// </summary>
    internal static class LocalFileChannels
    {
        /// <summary>
        /// This matches CachedReadStream's block size, so the block returned by Open fills one
        /// cache block.
        /// </summary>
        private const int FirstBlockSize = 64 * 1024;
        private static readonly ConcurrentDictionary<Guid, Channel> channels = new ConcurrentDictionary<Guid, Channel>();

        public static void Open(string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare, out Tuple<Guid, long, byte[]> result)
        {
            var channel = new Channel(new FileStream(fileName, fileMode, fileAccess, fileShare), fileMode == FileMode.Append);
            var id = Guid.NewGuid();
            // The channel is stored before the first read because Read looks it up by id.
            channels[id] = channel;
            byte[] firstBlock = null;
            // A write-only file gets a null first block.
            if (channel.Stream.CanRead)
            {
                Read(id, 0, FirstBlockSize, out firstBlock);
                // The position is rewound after the first-block read.
                channel.Stream.Position = 0;
            }

            result = Tuple.Create(id, channel.Stream.Length, firstBlock);
        }

        public static void Read(Guid fileId, long offset, int length, out byte[] data)
        {
            var stream = Get(fileId).Stream;
            stream.Position = offset;
            // The buffer is clamped to what lies between the offset and the end. For example,
            // length 65536 on a 1000-byte file at offset 0 gives 1000; an offset past the end
            // gives 0.
            var buffer = new byte[Math.Max(0, Math.Min(length, stream.Length - offset))];
            int count = 0, read;
            // FileStream.Read may return fewer bytes than asked, so reading loops until the buffer
            // is full or 0 is returned.
            while (count < buffer.Length && (read = stream.Read(buffer, count, buffer.Length - count)) > 0)
                count += read;
            // The buffer is trimmed to the bytes actually read.
            Array.Resize(ref buffer, count);
            data = buffer;
        }

        public static void Write(Guid fileId, long offset, ArraySegment<byte> data)
        {
            var channel = Get(fileId);
            // A file opened for appending cannot seek back before its old end, so it is written at
            // its end whatever the offset.
            channel.Stream.Position = channel.Append ? channel.Stream.Length : offset;
            channel.Stream.Write(data.Array, data.Offset, data.Count);
            // Flushing puts the data in the file before the command returns to the client.
            channel.Stream.Flush();
        }

        public static void SetLength(Guid fileId, long length) => Get(fileId).Stream.SetLength(length);

        public static void Close(Guid fileId)
        {
            // TryRemove makes a repeated or unknown close do nothing.
            if (channels.TryRemove(fileId, out var channel))
                channel.Stream.Dispose();
        }

        private static Channel Get(Guid fileId)
        {
            // An unknown or already closed id throws ObjectDisposedException, which reaches the
            // client as the command's error.
            if (!channels.TryGetValue(fileId, out var channel))
                throw new ObjectDisposedException(fileId.ToString(), "The file is not open on the agent.");
            return channel;
        }

        private sealed class Channel
        {
            public Channel(FileStream stream, bool append)
            {
                this.Stream = stream;
                this.Append = append;
            }

            public FileStream Stream { get; }
            public bool Append { get; }
        }
    }
}
