using System;
using System.IO;

namespace TcpSerSharp.io
{
    /// <summary>
    /// A read-only stream over a protocol: Read returns only the bytes that Decode finds to be data.
    /// </summary>
    public abstract class DecodingInputStream : Stream
    {
        private readonly Stream _is;
        private readonly byte[] _raw = new byte[1024];

        protected DecodingInputStream(Stream input)
        {
            this._is = input;
        }

        /// <summary>
        /// Takes the next byte off the wire; returns true with the data byte it gives, or false when
        /// the byte belongs to the protocol.
        /// </summary>
        protected abstract bool Decode(byte b, out byte data);

        /// <summary>
        /// Blocks until at least one data byte is decoded; returns 0 only at the end of the stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return 0;
            }

            int len = 0;
            while (len == 0)
            {
                int read = this._is.Read(this._raw, 0, Math.Min(count, this._raw.Length));
                if (read <= 0)
                {
                    return 0;
                }

                for (int i = 0; i < read; i++)
                {
                    if (this.Decode(this._raw[i], out byte data))
                    {
                        buffer[offset + len++] = data;
                    }
                }
            }

            return len;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
