using System.IO;
using TcpSerSharp.io.nvt;

namespace TcpSerSharp.hayes.remote
{
    /// <summary>
    /// Writes the remote-DCE link: data as it is with each 0xFF doubled (as telnet escapes IAC),
    /// and a signal change as 0xFF then its type code, plus 0x80 when the signal is on. Writes lock
    /// the underlying stream.
    /// </summary>
    public class RemoteDceOutputStream : NvtOutputStream
    {
        internal const int ESCAPE = 0xFF;
        internal const int ON = 0x80;

        public RemoteDceOutputStream(Stream os) : base(os)
        {
        }

        public virtual void SendEvent(RemoteDceEvent @event)
        {
            int code = (@event.EventType & 0x7F) | (@event.NewValue ? ON : 0);

            lock (this._os)
            {
                this._os.Write(new byte[] { ESCAPE, (byte)code }, 0, 2);
                this._os.Flush();
            }
        }
    }
}
