/*
 * Wraps a stream to log what passes through it, as hex dumps at DEBUG under the stream's name.
 * Reads are logged after they return, with the count actually read. Writes are logged before they
 * are passed on, and each write flushes the inner stream. Seek, Length and Position are not
 * supported.
 */
using System;
using System.IO;
using log4net;
using TcpSerSharp.util;

namespace TcpSerSharp.io
{
    /// <summary>
    /// Passes Read and Write through to an inner stream, logging each chunk at DEBUG under a name
    /// as a hex dump.
    /// </summary>
    public class LogStream : Stream
    {
        /// <summary>
        /// A static logger is shared by every instance, so _name is what tells their dumps apart.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(LogStream));

        private readonly Stream _inner;
        private readonly string _name;

        public LogStream(Stream inner, string name)
        {
            this._inner = inner;
            this._name = name;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = this._inner.Read(buffer, offset, count);
            // Logs only the bytes actually read, not the count asked for. A 0 at the end of the
            // stream logs nothing, because Log skips empty chunks.
            this.Log(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Logging comes first, so the data is in the log even if the write then throws.
            this.Log(buffer, offset, count);
            this._inner.Write(buffer, offset, count);
            this._inner.Flush();
        }

        private void Log(byte[] buffer, int offset, int count)
        {
            // IsDebugEnabled is checked first, so the hex dump string is not built while debug is
            // off.
            if (count > 0 && _log.IsDebugEnabled)
            {
                _log.Debug(this._name + ":\n" + Utility.dumpHex(buffer, offset, count));
            }
        }

        public override void Flush()
        {
            this._inner.Flush();
        }

        public override bool CanRead => this._inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => this._inner.CanWrite;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
