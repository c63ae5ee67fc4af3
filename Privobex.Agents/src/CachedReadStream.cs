/*
 * A stream over a file opened on the agent. Reads are served from the last block fetched while it
 * is younger than the cache span, and otherwise fetched again; writes, resizes and the close go
 * straight to the agent and drop the cached block.
 */
using System;
using System.IO;
using Privobex.Agents.Commands;

namespace Privobex.Agents
{
    /// <summary>
    /// The constructor takes a tuple shaped like the result of LocalFileChannels.Open: file id,
    /// file length, and an optional first block. The position and length are tracked here. Every
    /// command goes through Execute, which blocks on the agent's reply.
    /// </summary>
    internal sealed class CachedReadStream : Stream
    {
        /// <summary>
        /// This is the smallest read asked of the agent. A 100-byte Read at position 0 fetches up
        /// to 65536 bytes, so the following small reads are served from that block.
        /// </summary>
        private const int BlockSize = 64 * 1024;
        private readonly TimeSpan cacheSpan;
        private PrivobexAgentClient agent;
        private readonly Guid fileId;
        private long length;
        private long position;
        private byte[] block;
        private long blockOffset;
        /// <summary>
        /// This is when the cached block arrived. Once it is older than cacheSpan, the block is
        /// fetched again even if the position still falls inside it.
        /// </summary>
        private DateTime blockTime;

        public CachedReadStream(TimeSpan cacheSpan, PrivobexAgentClient agent, Tuple<Guid, long, byte[]> file)
        {
            this.cacheSpan = cacheSpan;
            this.agent = agent;
            this.fileId = file.Item1;
            this.length = file.Item2;
            // The first block can be null, as for a file that cannot be read; the first Read then
            // fetches. The timestamp is set now, so a supplied block counts as fresh.
            this.block = file.Item3;
            this.blockTime = DateTime.UtcNow;
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => true;
        public override long Length => this.length;
        public override long Position { get => this.position; set => this.position = value; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // A fetch is needed when there is no block, it is stale, or the position falls outside
            // the range from blockOffset up to blockOffset plus the block length. For example,
            // with blockOffset 0 and a 65536-byte block, position 65536 fetches again.
            if (this.block == null || DateTime.UtcNow - this.blockTime > this.cacheSpan || this.position < this.blockOffset || this.position >= this.blockOffset + this.block.Length)
            {
                // The agent trims the reply at end of file, so the block can be shorter than
                // asked, or empty past the end.
                this.block = (byte[])this.Execute(new FileReadCommand { FileId = this.fileId, Offset = this.position, Length = Math.Max(count, BlockSize) });
                this.blockOffset = this.position;
                this.blockTime = DateTime.UtcNow;
            }

            // These are the bytes left in the block from the position, capped by count. For
            // example, a 1000-byte block at offset 0, position 900 and count 500 gives 100. An
            // empty block gives 0, which marks end of stream.
            int available = (int)Math.Min(count, this.blockOffset + this.block.Length - this.position);
            if (available <= 0)
                return 0;
            Buffer.BlockCopy(this.block, (int)(this.position - this.blockOffset), buffer, offset, available);
            this.position += available;
            return available;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The block is dropped first so that a later Read cannot return bytes from before this
            // write.
            this.block = null;
            this.Execute(new FileWriteCommand { FileId = this.fileId, Offset = this.position, Data = new ArraySegment<byte>(buffer, offset, count) });
            this.position += count;
            // Length only grows here; a write inside the file leaves it as it is.
            this.length = Math.Max(this.length, this.position);
        }

        public override void SetLength(long value)
        {
            this.block = null;
            this.Execute(new FileSetLengthCommand { FileId = this.fileId, Length = value });
            this.length = value;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // An End seek is measured from the length kept here, which Write and SetLength keep in
            // step with the agent.
            this.position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? this.position + offset : this.length + offset;
            return this.position;
        }

        /// <summary>
        /// Each Write is sent to the agent at once, so nothing is held here to flush.
        /// </summary>
        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the agent makes a second Dispose send no further close. After that, every
            // other call throws ObjectDisposedException through Execute.
            if (this.agent != null)
            {
                this.Execute(new FileCloseCommand { FileId = this.fileId });
                this.agent = null;
            }

            base.Dispose(disposing);
        }

        private object Execute(AgentCommand command)
        {
            if (this.agent == null)
                throw new ObjectDisposedException(nameof(CachedReadStream));
            return this.agent.ExecuteCommandAsync(command).GetAwaiter().GetResult();
        }
    }
}
