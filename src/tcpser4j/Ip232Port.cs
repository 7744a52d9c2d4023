/*
 * Acts as a DCE port whose far end is a single TCP client on the loopback interface. Start
 * launches a background thread whose Run starts the listener and waits for a client
 * asynchronously. While a client is connected, the bytes it sends reach the registered listeners
 * as DATA events, and the shared output stream writes back to it. Connecting and disconnecting
 * toggle Dtr, which notifies listeners, and after a disconnect Run is called again to accept the
 * next client.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;
using TcpSerSharp.hayes;
using TcpSerSharp.io;

namespace TcpSerSharp.tcpser4j
{
    public class Ip232Port : IDcePort, IModemPort
    {
        private static ILog _log = LogManager.GetLogger(typeof(TcpPort));

        private readonly ArrayList _listeners = new ArrayList();
        private readonly CheckedOutputStream _os = new CheckedOutputStream();
        private bool _bDcd = false;
        private bool _bDtr = false;
        private Thread _thread;
        private int _iSpeed;
        private bool _bDsr;
        private bool _bRi;
        private Stream _is;
        private TcpListener _listenSock;
        private int _Handshake;

        /// <summary>
        /// Only builds the listener and the thread; nothing binds or accepts until Start.
        /// </summary>
        public Ip232Port(int port, int speed)
        {
            _thread = new Thread(Run) { IsBackground = true };
            _iSpeed = speed;

            try
            {
                // The listener is bound to loopback only, so clients must run on the same machine.
                _listenSock = new TcpListener(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch (IOException e)
            {
                _log.Error(e);
                throw new PortException("Listen Error", e);
            }
        }

        public virtual void Run()
        {
            try
            {
                try
                {
                    _listenSock.Start();

                    _listenSock.AcceptSocketAsync().ContinueWith(task =>
                    {
                        byte[] buf = new byte[1024];
                        int pos;

                        Socket socket = task.Result;
                        // The stream owns the socket, so closing the stream also closes the
                        // socket.
                        _is = new NetworkStream(socket, true);

                        // The same CheckedOutputStream instance is handed out for every
                        // connection; here it is given the new client's stream, and it is cleared
                        // after the client leaves.
                        _os.OutputStream = _is;

                        Dtr = true;

                        // Every chunk read is forwarded to listeners as a data event until the
                        // socket closes, a read returns 0 or the client drops the connection.
                        try
                        {
                            // The same 1024-byte buffer is passed with each event, together with
                            // the count actually read, so listeners should use only the first pos
                            // bytes.
                            while (socket.Connected && (pos = _is.Read(buf, 0, buf.Length)) > 0)
                            {
                                SendEvent(new DceEvent(this, DceEvent.DATA, false, true, buf, pos));
                            }
                        }
                        catch (IOException e)
                        {
                            _log.Error(e);
                        }

                        Dtr = false;

                        // Listeners get a second DSR event here, on top of the one the Dtr setter
                        // raised, always with true as the old value and false as the new one.
                        SendEvent(new DceEvent(this, DceEvent.DSR, true, false, new byte[1024], 0));

                        socket.Close();
                        _os.OutputStream = null;

                        // Waits 100 ms, then Run awaits the next client.
                        Thread.Sleep(100);

                        Run();
                    });
                }
                catch (IOException e)
                {
                    _log.Error(e);
                }
                catch (SocketException e)
                {
                    _log.Error(e);
                }
            }
            catch (IOException e)
            {
                _log.Fatal("PipedInputStream creation failed", e);
            }
        }

        public bool Dtr
        {
            set
            {
                // Listeners hear only real changes, with the previous and new values, and the
                // field is updated after they return.
                if (value != _bDtr)
                {
                    SendEvent(new DceEvent(this, DceEvent.DSR, _bDtr, value, new byte[1024], 0));
                }

                _bDtr = value;
            }
            get
            {
                return _bDtr;
            }
        }

        public virtual bool Dcd
        {
            set
            {
                _bDcd = value;
            }
            get
            {
                return _bDcd;
            }
        }

        public virtual void AddEventListener(IDceEventListener lsnr)
        {
            _listeners.Add(lsnr);
        }

        public virtual void RemoveEventListener(IDceEventListener listener)
        {
            if (_listeners.Contains(listener))
            {
                _listeners.Remove(listener);
            }

        }

        public virtual int Handshake
        {
            set
            {
            }
        }

        /// <summary>
        /// Values set through the IModemPort interface are only stored.
        /// </summary>
        int IModemPort.Handshake
        {
            set
            {
                _Handshake = value;
            }
        }

        public void Start()
        {
            _thread.Start();
        }

        public virtual Stream InputStream
        {
            get
            {
                return _is;
            }
        }

        public virtual CheckedOutputStream OutputStream
        {
            get
            {
                return _os;
            }
        }

        public Stream Stream
        {
            get
            {
                return InputStream;
            }
        }

        public virtual int Speed
        {
            get
            {
                return _iSpeed;
            }
        }

        /// <summary>
        /// Listeners are called in the order they were added, on the thread that raised the event.
        /// </summary>
        private void SendEvent(DceEvent @event)
        {
            if (_listeners.Count > 0)
            {
                for (int i = 0; i < _listeners.Count; i++)
                {
                    ((IDceEventListener)_listeners[i]).DceEvent(@event);
                }
            }
        }

        public virtual bool Ri
        {
            set
            {
                _bRi = value;
            }
            get
            {
                return _bRi;
            }
        }

        public virtual bool Dsr
        {
            set
            {
                _bDsr = value;
            }
            get
            {
                return _bDsr;
            }
        }
    }
}
