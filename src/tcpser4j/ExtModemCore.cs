/*
 * Extends the modem core with a phone book and a captive line. Dial swaps a number found in the
 * phone book for its stored entry before dialing. Hangup returns the line to the captive port when
 * one is set. AcceptCall takes a network call only when the line is idle or held by the captive
 * port. Setting InternalLine sends an init string to the captive modem and makes it the line port
 * if none is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using TcpSerSharp.hayes;
using TcpSerSharp.hayes.cmd;

namespace TcpSerSharp.tcpser4j
{
    public class ExtModemCore : ModemCore
    {
        private static ILog _log = LogManager.GetLogger(typeof(ExtModemCore));
        private ILinePort _captivePort;
        private Dictionary<string, object> _phoneBook = null;

        public ExtModemCore(IDcePort dcePort, ModemConfig cfg, ILinePortFactory factory, Dictionary<string, object> phoneBook) : base(dcePort, cfg, factory)
        {
            // A null phone book becomes an empty one, so Dial can look up keys without a null
            // check.
            this._phoneBook = (phoneBook == null) ? new Dictionary<string, object>() : phoneBook;
        }

        public override CommandResponse Dial(DialCommand cmd)
        {
            DialCommand newCmd;
            // Keys are looked up trimmed and lower-cased, so phone book keys must be lower case to
            // match; for example, dialing ' BBS ' looks up 'bbs'.
            string key = cmd.Data.Trim().ToLower();
            object entry;
            _phoneBook.TryGetValue(key, out entry);
            string str = entry as string;

            // An entry that is not a string is treated like a miss. A hit is reparsed with the
            // original modifier in front of it, and if that text does not parse, the dial goes
            // ahead with the original command.
            if (str != null)
            {
                newCmd = new DialCommand();
                string val = cmd.Modifier + str;

                try
                {
                    newCmd.Parse(Encoding.Latin1.GetBytes(val), 0, val.Length);
                }
                catch (CommandException e)
                {
                    newCmd = cmd;
                }
            }
            else
            {
                newCmd = cmd;
            }

            return base.Dial(newCmd);
        }

        public override CommandResponse Hangup()
        {
            CommandResponse resp = base.Hangup();

            if (_captivePort != null)
            {
                try
                {
                    LinePort = _captivePort;
                }
                catch (PortException e)
                {
                    _log.Error("Could not set CaptivePort");
                }
            }

            return resp;
        }

        public override bool AcceptCall(ILinePort call)
        {
            if (LinePort == null || LinePort == _captivePort)
            {
                // Drop our call, we aren't on the line
                LinePort = null;
                return base.AcceptCall(call);
            }
            else
            {
                return false;
            }
        }

        public virtual ILinePort InternalLine
        {
            set
            {
                _captivePort = value;

                try
                {
                    // Sends ATE0X0V0 and CR to the captive modem; the byte count is taken from the
                    // command string's length.
                    _captivePort.OutputStream.Write(Encoding.Latin1.GetBytes("ATE0X0V0\r"), 0, "ATE0X0V0\r".Length);

                    if (LinePort == null)
                    {
                        LinePort = value;
                    }
                }
                catch (System.IO.IOException e)
                {
                    throw new PortException("Could not configure captive modem", e);
                }
            }
        }
    }
}
