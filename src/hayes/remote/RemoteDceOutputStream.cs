using System;
using System.IO;

namespace TcpSerSharp.hayes.remote
{
    /// <summary>
    /// Writes the remote-DCE link: data as it is with each 0xFF doubled, and a signal change as
    /// 0xFF then its type code, plus 0x80 when the signal is on. Writes lock the underlying stream.
    /// </summary>
    public class RemoteDceOutputStream : Stream
    {
        internal const int ESCAPE = 0xFF;
        internal const int ON = 0x80;

        private readonly Stream _os;

        public RemoteDceOutputStream(Stream os)
        {
            this._os = os;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count * 2];
            int len = 0;
            for (int i = offset; i < offset + count; i++)
            {
                data[len++] = buffer[i];
                if (buffer[i] == ESCAPE)
                {
                    data[len++] = ESCAPE;
                }
            }

            this.Send(data, len);
        }

        public virtual void SendEvent(RemoteDceEvent @event)
        {
            int code = (@event.EventType & 0x7F) | (@event.NewValue ? ON : 0);
            this.Send(new byte[] { ESCAPE, (byte)code }, 2);
        }

        private void Send(byte[] data, int len)
        {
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
