/*
 * Forwards writes to a target stream that can be set or replaced at any time, and drops them while
 * the target is null, so the writer keeps one stream object while the target changes. Each write
 * flushes the target at once. Reading, seeking, Length and Position are not supported.
 */
using System;
using System.IO;

namespace TcpSerSharp.io
{
    /// <summary>
    /// A write-only stream that passes writes on to OutputStream when one is set and drops them
    /// while it is null.
    /// </summary>
    public class CheckedOutputStream : Stream
    {
        /// <summary>
        /// volatile so a target set on one thread is seen by writers on another. Each method copies
        /// it to a local once, so a change in mid-call cannot turn it null between the check and
        /// the use.
        /// </summary>
        private volatile Stream _os;

        /// <summary>
        /// Starts with no target, so writes are dropped until OutputStream is set.
        /// </summary>
        public CheckedOutputStream()
        {
        }

        public CheckedOutputStream(Stream os)
        {
            this._os = os;
        }

        public virtual Stream OutputStream
        {
            get
            {
                return this._os;
            }
            set
            {
                this._os = value;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Stream os = this._os;
            if (os != null)
            {
                os.Write(buffer, offset, count);
                os.Flush();
            }
        }

        public override void Flush()
        {
            Stream os = this._os;
            if (os != null)
            {
                os.Flush();
            }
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
