/*
 * Holds a source object, an integer event type and a boolean's old and new values; the constructor
 * sets all four, and the type and both values are exposed read-only.
 */
namespace TcpSerSharp.util
{
    public class SerialEvent
    {
        private System.Object Source;
        private int _type;
        private bool _old;
        private bool _new;

        public SerialEvent(System.Object @object, int type, bool oldValue, bool newValue)
        {
            Source = @object;
            _new = newValue;
            _old = oldValue;
            _type = type;
        }

        public virtual int EventType
        {
            get
            {
                return _type;
            }
        }

        public virtual bool NewValue
        {
            get
            {
                return _new;
            }
        }

        public virtual bool OldValue
        {
            get
            {
                return _old;
            }
        }
    }
}
