using TcpSerSharp.util;

namespace TcpSerSharp.hayes
{
    /// <summary>
    /// An event of the DTE side. A DATA event of length 0 means the data waits in the port's
    /// InputStream; otherwise the bytes are in Data, in a buffer the sender reuses.
    /// </summary>
    public class DceEvent : SerialEvent
    {
        public const int DATA = 1;
        public const int DSR = 4;

        private byte[] _data;
        private int _length;

        public DceEvent(object source, int type, bool oldValue, bool newValue, byte[] data, int length)
            : base(source, type, oldValue, newValue)
        {
            _data = data;
            _length = length;
        }

        public virtual byte[] Data
        {
            get
            {
                return _data;
            }
        }

        public virtual int Length
        {
            get
            {
                return _length;
            }
        }
    }
}
