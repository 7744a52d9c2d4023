/*
 * Builds a pool of emulated modems from configuration and routes incoming TCP calls to them. For
 * each configured modem, the constructor creates its DCE port, a phone book and an action list
 * layered over the pool template's, sends the combined init string and attaches an optional
 * captive modem. It then starts a thread that listens on the pool's TCP port. Each accepted
 * connection goes to the first modem waiting for a call, or else to the first on-hook modem that
 * takes it; if none does, the default BUSY actions run and the caller's DTR is lowered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;
using TcpSerSharp.tcpser4j.binding;
using TcpSerSharp.hayes;
using TcpSerSharp.io;
using TcpSerSharp.net;
using TcpSerSharp.tcpser4j.actions;

namespace TcpSerSharp.tcpser4j
{
    public class ModemPoolThread
    {
        private static ILog _log = LogManager.GetLogger(typeof(ModemPoolThread));

        private int _socketPort = 0;
        private Thread _thread;
        private TcpListener _ssock;
        private bool _bTerminated = false;
        /// <summary>
        /// Holds ExtModemCore instances only, because Run casts each entry to that type.
        /// </summary>
        internal ArrayList AlModems = new ArrayList();
        /// <summary>
        /// Actions from the template modem; they also run for calls that no modem accepts.
        /// </summary>
        internal EventActionList DefActionList = new EventActionList();

        public ModemPoolThread(ModemPool pool, Dictionary<string, object> masterPb)
        {
            // The master phone book is copied so that template and modem entries never change the
            // caller's dictionary, and each modem below gets its own copy of this one.
            Dictionary<string, object> pb = new Dictionary<string, object>(masterPb);
            Line line = pool.Line;

            // Without a line port the pool listens on port 0, for which the system picks a free
            // port.
            if (line != null && line.Port.HasValue)
            {
                _socketPort = line.Port.Value;
            }

            ModemInfo template = pool.TemplateModem;

            if (template != null)
            {
                AddActions(DefActionList, template);

                if (template.PhoneBook != null)
                    TcpSerial.BuildPhoneBook(template.PhoneBook, pb);
            }

            // A modem whose GetPort fails aborts the whole constructor, since GetPort rethrows its
            // errors.
            for (int i = 0, modemCount = pool.ModemSize; i < modemCount; i++)
            {
                ModemInfo m = pool.getModem(i);
                IDcePort port = GetPort(template, m);

                if (port != null)
                {
                    // Create modem and store it
                    ModemConfig cfg = new ModemConfig();
                    // Each modem's list starts from the defaults and then gets the modem's own
                    // actions.
                    EventActionList modemActions = new EventActionList(DefActionList);

                    AddActions(modemActions, m);

                    Dictionary<string, object> modemPb = new Dictionary<string, object>(pb);

                    if (m.PhoneBook != null)
                        TcpSerial.BuildPhoneBook(m.PhoneBook, modemPb);

                    ExtLinePortFactory factory = new ExtLinePortFactory();
                    ExtModemCore core = new ExtModemCore(port, cfg, factory, modemPb);
                    // DCD is inverted if either the template or the modem says so, and an unset
                    // value counts as false; for example, template unset and modem true give true.
                    core.DcdInverted = (((template != null && template.InvertDCD.HasValue) ? template.InvertDCD.Value : false) || ((m.InvertDCD.HasValue) ? m.InvertDCD.Value : false));
                    // Output stays off while the init string and captive setup run, and it is
                    // turned back on afterwards.
                    core.Output = false;

                    StringBuilder buf = new StringBuilder();

                    // The init line is 'at', then every template init string, then every modem
                    // init string, then the character held in register 3, the Hayes line
                    // terminator; for example, template 'E0' and modem 'V1' give 'atE0V1' plus
                    // that character.
                    buf.Append("at");

                    if (template != null)
                    {
                        int templateInitCount = template.InitializationSize;
                        for (int h = 0; h < templateInitCount; h++)
                        {
                            buf.Append(template.getInitialization(h));
                        }
                    }

                    int modemInitCount = m.InitializationSize;
                    for (int j = 0; j < modemInitCount; j++)
                    {
                        buf.Append(m.getInitialization(j));
                    }

                    buf.Append((char)cfg.GetRegister(3));
                    _log.Info("Initializing modem " + m.Type + ":" + m.Device);
                    try
                    {
                        // Latin-1 encodes one byte per char, so buf.Length is also the byte count.
                        core.ParseData(Encoding.Latin1.GetBytes(buf.ToString()), buf.Length);
                    }
                    catch (System.IO.IOException e)
                    {
                        _log.Error("Could not set modem initialization");
                        throw e;
                    }

                    if (m.CaptiveModem != null)
                    {
                        // The captive speed comes from the captive entry, else from the template,
                        // else it is 38400; the modem's own speed is not used.
                        Rs232LinePort captive = new Rs232LinePort(m.CaptiveModem.Device, m.CaptiveModem.Speed ?? template?.Speed ?? 38400);
                        captive.Start();
                        // Sends the captive modem its setup string and makes it the line port
                        // while no call holds the line.
                        core.InternalLine = captive;
                    }

                    core.Output = true;
                    // The listener is attached last, so configured actions see only events raised
                    // after setup.
                    core.AddEventListener(new ExtModemEventListener(modemActions));
                    AlModems.Add(core);
                }
            }

            // Wait for connections
            _thread = new Thread(Run) { IsBackground = true };
            // The thread's Run returns once the listener is started and the first accept is
            // scheduled; later accepts run in task continuations, not on this thread.
            _thread.Start();

        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public virtual ArrayList Modems
        {
            get
            {
                return AlModems;
            }
        }

        /// <summary>
        /// Run reads the port only when it first creates the listener, so a later change has no
        /// effect on it.
        /// </summary>
        public virtual int Port
        {
            set
            {
                _socketPort = value;
            }
            get
            {
                return _socketPort;
            }
        }

        public virtual void Restart()
        {
        }

        /// <summary>
        /// Speed is 38400 unless the template sets one, and the modem's own setting overrides both;
        /// for example, template 9600 and modem 19200 give 19200. The type is compared
        /// case-insensitively, and a null type throws.
        /// </summary>
        public virtual IDcePort GetPort(ModemInfo template, ModemInfo m)
        {
            string type = m.Type.ToLower();
            int speed = 38400;

            if (template != null && template.Speed.HasValue)
            {
                speed = template.Speed.Value;
            }

            if (m.Speed.HasValue)
            {
                speed = m.Speed.Value;
            }

            IDcePort port;

            // For remote232, HostAddress parses the device string into host and port; a
            // FormatException from parsing or a PortException from the port is logged and
            // rethrown.
            if (type.Equals("remote232"))
            {
                try
                {
                    HostAddress ha = new HostAddress(m.Device);

                    try
                    {
                        port = new RemoteDcePort(ha.Host, ha.Port, speed);
                    }
                    catch (PortException e)
                    {
                        _log.Error(m.Device + " returned error during initialization.", e);
                        throw e;
                    }
                }
                catch (System.FormatException e)
                {
                    _log.Error(m.Device + " is invalid.");
                    throw e;
                }
            }
            else if (type.Equals("ip232"))
            {
                // For ip232, the device must be a decimal port number for the loopback listener.
                try
                {
                    port = new Ip232Port(int.Parse(m.Device), speed);
                }
                catch (System.FormatException e)
                {
                    _log.Error(m.Device + " is not a valid IP232Port port number.");
                    throw e;
                }
                catch (PortException e)
                {
                    _log.Error(m.Device + " returned error during initialization.", e);
                    throw e;
                }
            }
            else
            {
                // Any other type is a serial port named by the device, and an empty or null device
                // throws NullReferenceException.
                if (m.Device != null && !m.Device.Equals(""))
                {
                    try
                    {
                        port = new Rs232DcePort(m.Device, speed);
                    }
                    catch (Exception e)
                    {
                        _log.Error(m.Device + " returned error during initialization.", e);
                        throw e;
                    }
                }
                else
                {
                    _log.Error("RS232 device not specified.");
                    throw new NullReferenceException();
                }
            }

            return port;
        }

        public virtual void Run()
        {
            TcpPort ipCall;

            try
            {
                // Listens on all interfaces for incoming calls; each accepted call is offered to a
                // modem. The listener is made once and stays open between calls.
                if (_ssock == null)
                {
                    _ssock = new TcpListener(new IPEndPoint(IPAddress.Any, _socketPort));
                    _ssock.Start();
                }

                // Each accept schedules a continuation that handles the call, pauses and calls Run
                // again, so one accept is pending at a time and the call stack does not grow.
                _ssock.AcceptSocketAsync().ContinueWith(task =>
                {
                    try
                    {
                        ModemCore modem;

                        Socket socket = task.Result;
                        ipCall = new TcpPort(socket);
                        modem = null;

                        // The first pass tries only modems waiting for a call, and AcceptCall can
                        // still refuse, for example when an ExtModemCore's line is held by another
                        // call.
                        for (int i = 0, modemCount = AlModems.Count; modem == null && i < modemCount; i++)
                        {
                            var alModem = (ExtModemCore)AlModems[i];

                            if (alModem.WaitingForCall && alModem.AcceptCall(ipCall))
                            {
                                modem = alModem;
                            }
                        }

                        // The second pass tries any on-hook modem, and runs only when the first
                        // pass found none.
                        for (int i = 0, modemCount = AlModems.Count; modem == null && i < modemCount; i++)
                        {
                            var alModem = (ExtModemCore)AlModems[i];

                            if (!alModem.OffHook && alModem.AcceptCall(ipCall))
                            {
                                modem = alModem;
                            }
                        }

                        if (modem == null)
                        {
                            // Runs the template's BUSY actions with direction 1, the code
                            // AddActions gives non-local actions, then lowers the caller's DTR.
                            DefActionList.Execute(new ModemEvent(ipCall, ModemEvent.BUSY), 1);

                            ipCall.Dtr = false;
                        }
                    }
                    catch (Exception e) when (!_bTerminated)
                    {
                        // A failed accept or call is logged and the next call is awaited; once the
                        // pool is terminated, the stopped listener's failure ends the loop.
                        _log.Error(e);
                    }

                    // A short pause before the next accept.
                    Thread.Sleep(100);
                    Run();
                });
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Converts each configured event action into an IEventAction in store. Direction is 0 for
        /// local and 1 for anything else; iterations default to 1 and asynchronous to false.
        /// Entries without content, or whose type is not file, java or exec in any case, add
        /// nothing, while an unmatched action name still yields an action with code 0.
        /// </summary>
        public virtual void AddActions(EventActionList store, ModemInfo modem)
        {
            int action = 0;

            for (int i = 0, eventCount = modem.EventActionSize; i < eventCount; i++)
            {
                // The action code is reset per entry, so an unsupported action such as inactivity
                // gets code 0, which no event has.
                action = 0;
                EventActionInfo eventaction = modem.getEventAction(i);
                int direction;
                if (eventaction.Direction == DirectionList.VALUE_local)
                {
                    direction = 0;
                }
                else
                {
                    direction = 1;
                }

                if (eventaction.Action.Equals(ActionList.VALUE_off_hook))
                {
                    action = ModemEvent.OFF_HOOK;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_on_hook))
                {
                    action = ModemEvent.ON_HOOK;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_pre_answer))
                {
                    action = ModemEvent.PRE_ANSWER;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_answer))
                {
                    action = ModemEvent.ANSWER;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_busy))
                {
                    action = ModemEvent.BUSY;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_pre_connect))
                {
                    action = ModemEvent.PRE_CONNECT;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_connect))
                {
                    action = ModemEvent.CONNECT;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_inactivity))
                { // Not Supported right now
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_no_answer))
                {
                    action = ModemEvent.NO_ANSWER;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_dial))
                {
                    action = ModemEvent.DIAL;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_ring))
                {
                    action = ModemEvent.RING;
                }
                else if (eventaction.Action.Equals(ActionList.VALUE_hangup))
                {
                    action = ModemEvent.HANGUP;
                }

                int iterations;

                if (eventaction.Iterations.HasValue)
                {
                    iterations = eventaction.Iterations.Value;
                }
                else
                {
                    iterations = 1;
                }

                bool async;

                if (eventaction.Asynchronous.HasValue)
                {
                    async = eventaction.Asynchronous.Value;
                }
                else
                {
                    async = false;
                }

                IEventAction newaction = null;
                if (eventaction.Content != null)
                {
                    // A null type with content set throws here.
                    string type = eventaction.Type.ToLower();

                    if (type.Equals("file"))
                    {
                        newaction = new FileEventAction(direction, action, eventaction.Content, iterations, async);
                    }
                    else if (type.Equals("java"))
                    {
                        newaction = AbstractEventAction.InstantiateEventAction(direction, action, eventaction.Content, iterations, async);
                    }
                    else if (type.Equals("exec"))
                    {
                        newaction = new ExecEventAction(direction, action, eventaction.Content, iterations, async);
                    }
                }

                if (newaction != null)
                {
                    store.Add(newaction);
                }
            }
        }

        public void Terminate()
        {
            // The flag is set before the listener is stopped, so the accept that fails because of
            // Stop is not logged as an error and the loop ends.
            _bTerminated = true;
            _ssock?.Stop();

            if (_thread.IsAlive)
            {
                _thread.Abort();
            }
        }

    }

}
