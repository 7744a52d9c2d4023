/*
 * Pairs a result's number with its word. ModemCore sends the word framed in CR LF under V1, or the
 * number and a CR under V0, using the shared instances below.
 */
namespace TcpSerSharp.hayes.cmd
{
    /// <summary>
    /// A result code: its number is shown with V0, its word with V1.
    /// </summary>
    public class CommandResponse
    {
        /// <summary>
        /// The numbers follow the Hayes result codes, which skip 5 to 7 before NO ANSWER at 8.
        /// </summary>
        public static readonly CommandResponse OK = new CommandResponse(0, "OK");
        public static readonly CommandResponse CONNECT = new CommandResponse(1, "CONNECT");
        public static readonly CommandResponse RING = new CommandResponse(2, "RING");
        public static readonly CommandResponse NO_CARRIER = new CommandResponse(3, "NO CARRIER");
        public static readonly CommandResponse ERROR = new CommandResponse(4, "ERROR");
        public static readonly CommandResponse NO_ANSWER = new CommandResponse(8, "NO ANSWER");

        private int _code;
        private string _text;

        public CommandResponse(int code, string text)
        {
            _code = code;
            _text = text;
        }

        public virtual int Code
        {
            get
            {
                return _code;
            }
        }

        public virtual string Text
        {
            get
            {
                return _text;
            }
        }
    }
}
