/*
 * Emulates a Hayes-style modem between a DTE port and a line port, which either a factory builds
 * on dial or AcceptCall hands in. DTE bytes arrive through the DceEvent handler and ParseData. In
 * command mode they are echoed and gathered into a line that Execute runs when the S3 character
 * arrives. In data mode they are copied to the line while CheckEscape watches for the guarded
 * escape sequence. Line events copy data back to the DTE, end calls when carrier drops and count
 * rings toward auto-answer, while Dial, Answer, Connect and Hangup move the state flags, fire
 * ModemEvents and drive DCD, with results sent subject to Q, V and Output.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using log4net;
using TcpSerSharp.hayes.cmd;

namespace TcpSerSharp.hayes
{
    /// <summary>
    /// The Hayes modem: AT commands from the DTE in command mode, bytes passed between the DTE and
    /// the line in data mode. Events from the DTE reader, the line reader and the ring timer are
    /// serialized on one lock.
    /// </summary>
    public class ModemCore : IDceEventListener, ILineEventListener
    {
        private static ILog _log = LogManager.GetLogger(typeof(ModemCore));

        /// <summary>
        /// Every path that changes the modem's state takes this lock, including the escape timer's
        /// callback; C# locks are reentrant, so Dial, Hangup and the LinePort setter can lock again
        /// inside an already locked handler.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ArrayList _listeners = new ArrayList();
        /// <summary>
        /// The command line typed so far, capped at 255 characters and cleared each time S3 ends
        /// it.
        /// </summary>
        private readonly StringBuilder _cmdLine = new StringBuilder();
        private IDcePort _dcePort;
        private ModemConfig _cfg;
        private ILinePortFactory _factory;
        private ILinePort _line;
        /// <summary>
        /// A line not yet started; StartLine starts it only while it is still the current line, so
        /// a port that was replaced is never started.
        /// </summary>
        private ILinePort _toStart;
        /// <summary>
        /// Holds the latest escape timer so it stays referenced until it fires.
        /// </summary>
        private Timer _escapeTimer;
        private bool _offHook = false;
        /// <summary>
        /// Stays true after an escape to command mode so ATO can resume data mode; only Hangup
        /// clears it.
        /// </summary>
        private bool _connected = false;
        private bool _dataMode = false;
        private bool _ringing = false;
        /// <summary>
        /// Set by ATA with no ringing line: the modem stays off hook until AcceptCall brings a call
        /// or any DTE byte cancels the wait.
        /// </summary>
        private bool _waitingForCall = false;
        private bool _dcdInverted = false;
        private bool _output = true;
        /// <summary>
        /// Escape characters counted in a row by CheckEscape, from 0 to 3.
        /// </summary>
        private int _plusCount = 0;
        /// <summary>
        /// Tick time in milliseconds of the last DTE byte in data mode, or of the connect; the
        /// guard-time checks measure from it.
        /// </summary>
        private long _lastData = 0;

        public ModemCore(IDcePort dcePort, ModemConfig cfg, ILinePortFactory factory)
        {
            _dcePort = dcePort;
            _cfg = cfg;
            _factory = factory;
            // The listener is added and DCD is driven before the port starts; since the modem is
            // not connected yet, DCD starts low.
            _dcePort.AddEventListener(this);
            UpdateDcd();
            _dcePort.Start();
        }

        public virtual IDcePort DcePort
        {
            get
            {
                return _dcePort;
            }
        }

        /// <summary>
        /// The line the modem listens to; setting it moves the listener from the old port.
        /// </summary>
        public virtual ILinePort LinePort
        {
            get
            {
                return _line;
            }
            set
            {
                lock (_lock)
                {
                    if (_line != null)
                    {
                        _line.RemoveEventListener(this);
                    }

                    _line = value;

                    if (_line != null)
                    {
                        _line.AddEventListener(this);
                    }
                }
            }
        }

        public virtual bool DcdInverted
        {
            set
            {
                lock (_lock)
                {
                    _dcdInverted = value;
                    // Drives DCD again at once, so the new polarity shows without waiting for a
                    // connect or a hangup.
                    UpdateDcd();
                }
            }
        }

        /// <summary>
        /// False silences echo and results.
        /// </summary>
        public virtual bool Output
        {
            set
            {
                _output = value;
            }
        }

        public virtual bool WaitingForCall
        {
            get
            {
                return _waitingForCall;
            }
        }

        public virtual bool OffHook
        {
            get
            {
                return _offHook;
            }
        }

        public virtual void AddEventListener(IModemEventListener lsnr)
        {
            _listeners.Add(lsnr);
        }

        /// <summary>
        /// Takes a call as the ringing line when on hook with no line, and starts it, or answers it
        /// at once when waiting for a call.
        /// </summary>
        public virtual bool AcceptCall(ILinePort call)
        {
            lock (_lock)
            {
                // Refused while a line is held, or while off hook for a dial or a call, unless ATA
                // has left the modem waiting.
                if (_line != null || (_offHook && !_waitingForCall))
                {
                    return false;
                }

                LinePort = call;
                _toStart = call;
                // StartLine clears _toStart, so the StartLine inside Answer does not start this
                // port a second time; _ringing then lets ATA or S0 auto-answer take the call.
                StartLine();
                _ringing = true;

                if (_waitingForCall)
                {
                    Answer();
                }

                return true;
            }
        }

        /// <summary>
        /// Asks the factory for a line; CONNECT and data mode on success, NO ANSWER when the line
        /// does not answer. The result has been sent when this returns.
        /// </summary>
        public virtual CommandResponse Dial(DialCommand cmd)
        {
            lock (_lock)
            {
                // Goes off hook before asking the factory, so listeners see OFF_HOOK and DIAL even
                // when the dial fails.
                _offHook = true;
                Fire(ModemEvent.OFF_HOOK);
                Fire(ModemEvent.DIAL);

                try
                {
                    // The lock is held across the factory call and the start, so no DTE or line
                    // event is handled until the dial has ended.
                    ILinePort port = _factory.CreateLinePort(cmd);
                    LinePort = port;
                    _toStart = port;
                    StartLine();
                    // Connect has already sent CONNECT; Execute ignores the returned value and
                    // returns null so the result is not sent twice.
                    Connect();
                    return CommandResponse.CONNECT;
                }
                catch (PortException e)
                {
                    // A PortException from any step ends the dial: NO ANSWER is sent and the modem
                    // goes back on hook before the return.
                    _log.Info("Dial " + cmd.Data + " failed: " + e.Message);
                    Fire(ModemEvent.NO_ANSWER);
                    SendResponse(CommandResponse.NO_ANSWER);
                    _offHook = false;
                    Fire(ModemEvent.ON_HOOK);
                    return CommandResponse.NO_ANSWER;
                }
            }
        }

        /// <summary>
        /// Ends a call or a wait for one: drops the line, fires hangup and on-hook, lowers DCD and
        /// returns to command mode.
        /// </summary>
        public virtual CommandResponse Hangup()
        {
            lock (_lock)
            {
                // Already on hook, nothing changes and ATH just answers OK.
                if (_offHook)
                {
                    if (_line != null)
                    {
                        // The listener is detached before DTR drops, so a DCD-off event from the
                        // line, if one comes, is not handled as a second hangup.
                        ILinePort line = _line;
                        LinePort = null;
                        line.Dtr = false;
                    }

                    _offHook = false;
                    _waitingForCall = false;
                    _ringing = false;
                    _dataMode = false;
                    _connected = false;
                    _plusCount = 0;
                    Fire(ModemEvent.HANGUP);
                    Fire(ModemEvent.ON_HOOK);
                    UpdateDcd();
                    // Clears the S1 ring count for the next call.
                    _cfg.SetRegister(1, 0);
                }

                return CommandResponse.OK;
            }
        }

        /// <summary>
        /// Bytes from the DTE: commands in command mode, the line's data in data mode.
        /// </summary>
        public virtual void ParseData(byte[] data, int len)
        {
            lock (_lock)
            {
                for (int i = 0; i < len; i++)
                {
                    if (_dataMode)
                    {
                        // Every byte is checked for the escape and still passed on to the line,
                        // escape characters included.
                        CheckEscape(data[i]);
                        Write(_line, data, i, 1);
                    }
                    else if (_waitingForCall)
                    {
                        // Any byte during a wait for a call cancels it with NO CARRIER; that byte
                        // is dropped, and the next ones are parsed as commands.
                        _waitingForCall = false;
                        _offHook = false;
                        SendResponse(CommandResponse.NO_CARRIER);
                        Fire(ModemEvent.ON_HOOK);
                    }
                    else if (ParseCommandByte(data[i]) && (_dataMode || _waitingForCall))
                    {
                        // The rest of the chunk came with the command that left command mode.
                        return;
                    }
                }
            }
        }

        void IDceEventListener.DceEvent(DceEvent @event)
        {
            if (@event.EventType == DceEvent.DATA)
            {
                byte[] data = @event.Data;
                int len = @event.Length;

                // A zero length means the bytes wait in the port's stream: up to 1024 are read
                // here, outside the lock; a read error drops the event, and a read of 0 bytes
                // parses nothing.
                if (len == 0)
                {
                    data = new byte[1024];

                    try
                    {
                        len = _dcePort.InputStream.Read(data, 0, data.Length);
                    }
                    catch (IOException e)
                    {
                        _log.Error(e);
                        return;
                    }
                }

                ParseData(data, len);
            }
            else if (@event.EventType == DceEvent.DSR && @event.OldValue && !@event.NewValue)
            {
                // Only DSR falling from on to off hangs up; other DSR changes are ignored.
                Hangup();
            }
        }

        void ILineEventListener.LineEvent(LineEvent @event)
        {
            lock (_lock)
            {
                switch (@event.EventType)
                {
                    case LineEvent.DATA:
                        // Line data reaches the DTE only in data mode; after an escape to command
                        // mode it is dropped.
                        if (_dataMode)
                        {
                            Write(_dcePort, @event.Data, 0, @event.Length);
                        }
                        break;
                    case LineEvent.DCD:
                        // Carrier loss during a call: Hangup runs first, so NO CARRIER follows the
                        // HANGUP and ON_HOOK events.
                        if (_offHook && !@event.NewValue)
                        {
                            Hangup();
                            SendResponse(CommandResponse.NO_CARRIER);
                        }
                        else if (_ringing && !@event.NewValue)
                        {
                            // The caller left before the answer: the line is let go, and on hook
                            // Hangup only puts back a captive line.
                            LinePort = null;
                            _ringing = false;
                            // S1 is cleared here because Hangup, called on hook, leaves the
                            // registers alone.
                            _cfg.SetRegister(1, 0);
                            Hangup();
                        }
                        break;
                    case LineEvent.RINGING:
                        // Only a rising edge while on hook is a ring, so a ring signal that stays
                        // on counts once.
                        if (!_offHook && @event.NewValue && !@event.OldValue)
                        {
                            _ringing = true;
                            SendResponse(CommandResponse.RING);
                            Fire(ModemEvent.RING);
                            // S1 counts rings: with S0=2 the first ring makes S1 1 and the second
                            // makes it 2, which meets S0 and answers. Past 255 SetRegister refuses
                            // the increment, so S1 stays at 255.
                            _cfg.SetRegister(1, _cfg.GetRegister(1) + 1);

                            if (_cfg.GetRegister(0) > 0 && _cfg.GetRegister(1) >= _cfg.GetRegister(0))
                            {
                                Answer();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a byte to the command line; runs the line at S3. Returns true when a line ran.
        /// </summary>
        private bool ParseCommandByte(byte b)
        {
            // Echo comes before the byte is interpreted, so the S3 and backspace characters are
            // echoed too.
            if (_output && _cfg.Echo)
            {
                Write(_dcePort, new byte[] { b }, 0, 1);
            }

            if (b == _cfg.GetRegister(3))
            {
                string line = _cmdLine.ToString();
                _cmdLine.Clear();
                // Text before the first AT, in either case, is ignored; a line with no AT gets no
                // result at all.
                int at = line.IndexOf("AT", StringComparison.OrdinalIgnoreCase);

                if (at < 0)
                {
                    return false;
                }

                // Execute gets the text after AT, so a bare AT runs nothing and answers OK.
                CommandResponse resp = Execute(line.Substring(at + 2));

                if (resp != null)
                {
                    SendResponse(resp);
                }

                return true;
            }

            if (b == _cfg.GetRegister(5))
            {
                // Backspace removes one buffered character and does nothing on an empty buffer.
                if (_cmdLine.Length > 0)
                {
                    _cmdLine.Length--;
                }
            }
            else if (_cmdLine.Length < 255)
            {
                // Past 255 characters further bytes are dropped until S3 ends the line.
                _cmdLine.Append((char)b);
            }

            return false;
        }

        /// <summary>
        /// Runs the commands of one line left to right. Returns the line's result, or null when a
        /// command has sent its own.
        /// </summary>
        private CommandResponse Execute(string line)
        {
            // Only H changes resp, and Hangup always returns OK, so a line that runs to its end
            // answers OK.
            CommandResponse resp = CommandResponse.OK;
            int i = 0;

            while (i < line.Length)
            {
                char c = char.ToUpperInvariant(line[i++]);
                int n;

                switch (c)
                {
                    case ' ':
                        break;
                    // ATA answers a ringing line at once, with Connect sending CONNECT, or with no
                    // call goes off hook to wait for AcceptCall; either way the rest of the line
                    // is ignored.
                    case 'A':
                        if (_offHook)
                        {
                            return CommandResponse.ERROR;
                        }

                        if (_line != null && _ringing)
                        {
                            Answer();
                        }
                        else
                        {
                            _offHook = true;
                            _waitingForCall = true;
                            Fire(ModemEvent.OFF_HOOK);
                        }
                        return null;
                    case 'D':
                        // ATD takes the whole rest of the line as its argument, so nothing after D
                        // runs as a command; a bad argument gives ERROR even off hook, because
                        // parsing comes first.
                        DialCommand cmd = new DialCommand();

                        try
                        {
                            byte[] arg = Encoding.Latin1.GetBytes(line.Substring(i));
                            cmd.Parse(arg, 0, arg.Length);
                        }
                        catch (CommandException)
                        {
                            return CommandResponse.ERROR;
                        }

                        if (_offHook)
                        {
                            return CommandResponse.ERROR;
                        }

                        Dial(cmd);
                        return null;
                    case 'E':
                        // A missing digit reads as 0, so ATE means ATE0; any value above 1 is
                        // ERROR. Q and V below work the same way.
                        if ((n = ReadNumber(line, ref i)) > 1)
                        {
                            return CommandResponse.ERROR;
                        }
                        _cfg.Echo = n == 1;
                        break;
                    case 'H':
                        // Only H or H0 hang up; H1 and above give ERROR.
                        if (ReadNumber(line, ref i) != 0)
                        {
                            return CommandResponse.ERROR;
                        }
                        resp = Hangup();
                        break;
                    case 'O':
                        // ATO resumes data mode only after an escape during a call; CONNECT is
                        // sent, but no PRE_CONNECT or CONNECT event is fired.
                        if (ReadNumber(line, ref i) != 0 || !_connected)
                        {
                            return CommandResponse.ERROR;
                        }
                        _dataMode = true;
                        return CommandResponse.CONNECT;
                    case 'Q':
                        if ((n = ReadNumber(line, ref i)) > 1)
                        {
                            return CommandResponse.ERROR;
                        }
                        _cfg.Quiet = n == 1;
                        break;
                    case 'V':
                        if ((n = ReadNumber(line, ref i)) > 1)
                        {
                            return CommandResponse.ERROR;
                        }
                        _cfg.Verbose = n == 1;
                        break;
                    case 'S':
                        // ATSn=v sets a register and ATSn? prints it as three digits, so S12?
                        // gives 050; with neither is ERROR, ATS2= sets 0, and SetRegister rejects
                        // a register or value above 255.
                        n = ReadNumber(line, ref i);

                        if (i < line.Length && line[i] == '=')
                        {
                            i++;
                            if (!_cfg.SetRegister(n, ReadNumber(line, ref i)))
                            {
                                return CommandResponse.ERROR;
                            }
                        }
                        else if (i < line.Length && line[i] == '?' && n < 256)
                        {
                            i++;
                            string value = _cfg.GetRegister(n).ToString("D3");
                            SendText(_cfg.Verbose ? "\r\n" + value + "\r\n" : value + "\r\n");
                        }
                        else
                        {
                            return CommandResponse.ERROR;
                        }
                        break;
                    case 'Z':
                        // Resets registers and flags only; the call state is kept.
                        _cfg.Reset();
                        break;
                    default:
                        // Any other character stops the line with ERROR; commands before it have
                        // already taken effect.
                        return CommandResponse.ERROR;
                }
            }

            return resp;
        }

        /// <summary>
        /// Reads decimal digits at i and leaves i after them, with no digit giving 0; reading stops
        /// once the value reaches 1000, so S12345 reads 1234 and leaves the 5 to fail as a command.
        /// </summary>
        private static int ReadNumber(string line, ref int i)
        {
            int n = 0;

            while (i < line.Length && char.IsDigit(line[i]) && n < 1000)
            {
                n = n * 10 + (line[i++] - '0');
            }

            return n;
        }

        /// <summary>
        /// Answers the ringing line, or the call taken while waiting for one.
        /// </summary>
        private void Answer()
        {
            _waitingForCall = false;
            _ringing = false;

            // Coming from AcceptCall while waiting, the modem is already off hook, so OFF_HOOK is
            // not fired twice.
            if (!_offHook)
            {
                _offHook = true;
                Fire(ModemEvent.OFF_HOOK);
            }

            Fire(ModemEvent.PRE_ANSWER);
            _line.Dtr = true;
            // Starts the port only if it is still pending in _toStart; a line already started is
            // left alone.
            StartLine();
            Fire(ModemEvent.ANSWER);
            Connect();
        }

        /// <summary>
        /// Starts a line that came from the factory or AcceptCall, once.
        /// </summary>
        private void StartLine()
        {
            if (_toStart != null && _toStart == _line)
            {
                _toStart = null;
                _line.Start();
            }
        }

        private void Connect()
        {
            // Fixed order: PRE_CONNECT, the CONNECT result, the CONNECT event, then DCD and data
            // mode; the guard clock restarts here, so an escape needs S12 of silence after the
            // connect.
            Fire(ModemEvent.PRE_CONNECT);
            SendResponse(CommandResponse.CONNECT);
            Fire(ModemEvent.CONNECT);
            _connected = true;
            UpdateDcd();
            _dataMode = true;
            _plusCount = 0;
            _lastData = Environment.TickCount64;
        }

        /// <summary>
        /// Counts escape characters that follow the guard time of silence; the third one starts a
        /// timer that returns to command mode when the guard time passes with no other byte.
        /// </summary>
        private void CheckEscape(byte b)
        {
            long now = Environment.TickCount64;
            // S12 is in fiftieths of a second, so the guard in milliseconds is S12*20: the default
            // 50 gives 1000 ms.
            long guard = _cfg.GetRegister(12) * 20;
            bool quiet = now - _lastData >= guard;

            // The first S2 character needs a full guard of silence before it; the second and third
            // must each come within the guard of the byte before.
            if (b == _cfg.GetRegister(2) && ((_plusCount == 0 && quiet) || (_plusCount > 0 && _plusCount < 3 && !quiet)))
            {
                if (++_plusCount == 3)
                {
                    // Fires 20 ms after the guard ends, so if nothing else came, its check finds a
                    // full guard of silence.
                    _escapeTimer = new Timer(EscapeTimeout, null, guard + 20, Timeout.Infinite);
                }
            }
            else
            {
                // Any other byte, an S2 character off its timing or a fourth S2 character resets
                // the count, so a pending timer finds 0 and does nothing.
                _plusCount = 0;
            }

            _lastData = now;
        }

        private void EscapeTimeout(object state)
        {
            lock (_lock)
            {
                // Runs on a timer thread and checks again under the lock that data mode, the count
                // of three and the silence all still hold.
                if (_dataMode && _plusCount == 3 && Environment.TickCount64 - _lastData >= _cfg.GetRegister(12) * 20)
                {
                    _plusCount = 0;
                    // _connected stays true, so ATO can resume the call.
                    _dataMode = false;
                    SendResponse(CommandResponse.OK);
                }
            }
        }

        private void UpdateDcd()
        {
            // DCD follows the connection and is flipped when inverted: connected and not inverted
            // drives it high, and so does idle and inverted.
            _dcePort.Dcd = _connected ^ _dcdInverted;
        }

        private void Fire(int type)
        {
            // Listeners run on the calling thread, in the order they were added, while the lock is
            // held.
            ModemEvent ev = new ModemEvent(this, type);

            for (int i = 0; i < _listeners.Count; i++)
            {
                ((IModemEventListener)_listeners[i]).HandleEvent(ev);
            }
        }

        private void SendResponse(CommandResponse resp)
        {
            if (!_cfg.Quiet)
            {
                // V1 frames the word as "\r\nOK\r\n"; V0 sends the number and a CR, as "0\r"; Q1
                // sends nothing.
                SendText(_cfg.Verbose ? "\r\n" + resp.Text + "\r\n" : resp.Code + "\r");
            }
        }

        private void SendText(string text)
        {
            if (_output)
            {
                // Latin1 gives one byte per character, so text.Length is also the byte count.
                Write(_dcePort, Encoding.Latin1.GetBytes(text), 0, text.Length);
            }
        }

        /// <summary>
        /// A port that fails (closed, gone) is logged; the event handler goes on.
        /// </summary>
        private static void Write(IModemPort port, byte[] data, int start, int len)
        {
            try
            {
                port.OutputStream.Write(data, start, len);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }
    }
}
