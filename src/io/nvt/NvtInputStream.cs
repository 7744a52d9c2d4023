/*
 * Decodes incoming telnet bytes one at a time with a state machine that DecodingInputStream.Read
 * drives. Data bytes pass through, and IAC IAC yields one 0xFF. WILL and DO are answered at once
 * on the output stream, as NvtConfig allows. The state is kept between Read calls, so a command
 * split across two reads is still decoded. Replies are written under a lock on the output stream;
 * NvtOutputStream takes the same lock when both wrap the same stream, so a reply does not land in
 * the middle of a data write.
 */
using System.IO;
using log4net;

namespace TcpSerSharp.io.nvt
{
    /// <summary>
    /// Reads telnet data: Read returns data bytes only. IAC IAC is a data 0xFF; WILL and DO are
    /// answered on the output stream per NvtConfig; WONT, DONT, subnegotiations and other commands
    /// are dropped.
    /// </summary>
    public class NvtInputStream : DecodingInputStream
    {
        private static ILog _log = LogManager.GetLogger(typeof(NvtInputStream));

        /// <summary>
        /// DATA reads data. COMMAND follows an IAC. OPTION follows WILL, WONT, DO or DONT and
        /// expects the option byte. SUB is inside a subnegotiation, and SUB_IAC follows an IAC
        /// inside it.
        /// </summary>
        private const int DATA = 0;
        private const int COMMAND = 1;
        private const int OPTION = 2;
        private const int SUB = 3;
        private const int SUB_IAC = 4;

        private readonly Stream _os;
        private readonly NvtConfig _cfg;
        private int _state;
        /// <summary>
        /// Holds the WILL, WONT, DO or DONT byte until its option byte arrives.
        /// </summary>
        private int _verb;

        /// <summary>
        /// iacRead true means the caller already consumed an IAC, so the next byte is a command.
        /// </summary>
        public NvtInputStream(Stream input, Stream output, NvtConfig cfg, bool iacRead) : base(input)
        {
            this._os = output;
            this._cfg = cfg;
            // Starting in COMMAND reads the first byte as the command that follows an IAC the
            // caller already consumed.
            this._state = iacRead ? COMMAND : DATA;
        }

        protected override bool Decode(byte b, out byte data)
        {
            // The out parameter must be set on every path. It counts only when true is returned.
            data = b;
            switch (this._state)
            {
                case DATA:
                    if (b == NvtCommands.IAC)
                    {
                        this._state = COMMAND;
                        return false;
                    }
                    return true;
                case COMMAND:
                    // DATA is set first, so any command byte not matched below is dropped along
                    // with its IAC.
                    this._state = DATA;
                    if (b == NvtCommands.IAC)
                    {
                        return true;
                    }
                    else if (b >= NvtCommands.WILL)
                    {
                        // WILL, WONT, DO and DONT are 251 to 254, and 255 was handled above, so b
                        // >= WILL catches exactly these four.
                        this._verb = b;
                        this._state = OPTION;
                    }
                    else if (b == NvtCommands.SB)
                    {
                        this._state = SUB;
                    }
                    break;
                case OPTION:
                    this._state = DATA;
                    // Answer replies only to WILL and DO. WONT and DONT are swallowed here with no
                    // reply.
                    this.Answer(this._verb, b);
                    break;
                case SUB:
                    if (b == NvtCommands.IAC)
                    {
                        this._state = SUB_IAC;
                    }
                    break;
                case SUB_IAC:
                    // Only IAC SE ends a subnegotiation. IAC followed by any other byte, a doubled
                    // IAC included, goes back to skipping.
                    this._state = b == NvtCommands.SE ? DATA : SUB;
                    break;
            }
            return false;
        }

        private void Answer(int verb, int option)
        {
            int reply;
            if (verb == NvtCommands.WILL)
            {
                reply = this._cfg.AcceptsWill(option) ? NvtCommands.DO : NvtCommands.DONT;
            }
            else if (verb == NvtCommands.DO)
            {
                reply = this._cfg.AcceptsDo(option) ? NvtCommands.WILL : NvtCommands.WONT;
            }
            else
            {
                return;
            }

            _log.Debug("Telnet " + verb + " " + option + " answered " + reply);
            // Example: the remote sends IAC WILL 1 (ECHO). AcceptsWill(1) is true, so the reply is
            // IAC DO 1, the bytes 255 253 1.
            byte[] answer = { NvtCommands.IAC, (byte)reply, (byte)option };
            lock (this._os)
            {
                this._os.Write(answer, 0, answer.Length);
                this._os.Flush();
            }
        }
    }
}
