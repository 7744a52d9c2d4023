using TcpSerSharp.util;

namespace TcpSerSharp.hayes.remote
{
    /// <summary>
    /// A signal change on the remote-DCE link. The type code goes on the wire.
    /// </summary>
    public class RemoteDceEvent : SerialEvent
    {
        public const int DCD = 1;
        public const int DTR = 2;
        public const int DSR = 3;
        public const int RI = 4;

        public RemoteDceEvent(object source, int type, bool oldValue, bool newValue)
            : base(source, type, oldValue, newValue)
        {
        }
    }
}
