/*
 * Escapes outgoing telnet data by doubling each 0xFF so the receiver does not read it as IAC. Each
 * escaped chunk is written and flushed under a lock on the underlying stream.
 * RemoteDceOutputStream builds on it and takes the same lock for its signal bytes.
 */
using System;
using System.IO;

namespace TcpSerSharp.io.nvt
{
    /// <summary>
    /// Writes telnet data: each 0xFF (IAC) is doubled. Writes lock the underlying stream.
    /// </summary>
    public class NvtOutputStream : Stream
    {
        /// <summary>
        /// Protected so subclasses can write to it and lock on it. Locking on this one object keeps
        /// their writes and these from interleaving.
        /// </summary>
        protected readonly Stream _os;

        public NvtOutputStream(Stream os)
        {
            this._os = os;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // At worst every byte is 0xFF, so twice count always fits. For example, FF 41 FF
            // (count 3) becomes FF FF 41 FF FF, len 5.
            byte[] data = new byte[count * 2];
            int len = 0;
            for (int i = offset; i < offset + count; i++)
            {
                data[len++] = buffer[i];
                if (buffer[i] == NvtCommands.IAC)
                {
                    data[len++] = NvtCommands.IAC;
                }
            }

            lock (this._os)
            {
                this._os.Write(data, 0, len);
                this._os.Flush();
            }
        }

        public override void Flush()
        {
            this._os.Flush();
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
