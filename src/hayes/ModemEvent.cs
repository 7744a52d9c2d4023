/*
 * Carries one modem state change: the object that fired it, which ModemCore passes as itself, and
 * a type code from the constants below.
 */
namespace TcpSerSharp.hayes
{
    /// <summary>
    /// A modem's state change, numbered as the event actions of config.xml are.
    /// </summary>
    public class ModemEvent
    {
        /// <summary>
        /// These are distinct codes, not bit flags; listeners compare EventType with them one by
        /// one.
        /// </summary>
        public const int OFF_HOOK = 1;
        public const int ANSWER = 2;
        public const int DIAL = 3;
        public const int RING = 5;
        public const int CONNECT = 6;
        public const int HANGUP = 7;
        public const int BUSY = 8;
        public const int NO_ANSWER = 9;
        public const int ON_HOOK = 11;
        public const int PRE_ANSWER = 14;
        public const int PRE_CONNECT = 15;

        private object _source;
        private int _type;

        public ModemEvent(object source, int type)
        {
            _source = source;
            _type = type;
        }

        public virtual object Source
        {
            get
            {
                return _source;
            }
        }

        public virtual int EventType
        {
            get
            {
                return _type;
            }
        }
    }
}
