using TcpSerSharp.util;

namespace TcpSerSharp.hayes
{
    /// <summary>
    /// An event of the line side; DATA events carry the bytes read from the line.
    /// </summary>
    public class LineEvent : SerialEvent
    {
        public const int DATA = 1;
        public const int DCD = 2;
        public const int DSR = 3;
        public const int RINGING = 4;

        private byte[] _data;
        private int _length;

        public LineEvent(object source, int type, bool oldValue, bool newValue, byte[] data, int length)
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
