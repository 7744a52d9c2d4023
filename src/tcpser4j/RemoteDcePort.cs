/*
 * Connects out to a remote DCE over TCP and presents it as a local DCE port. The constructor
 * connects the socket and builds the output streams over the network stream, and Start then
 * launches the background reader. The reader decodes the same stream with a RemoteDceInputStream.
 * Plain bytes go to the registered IDceEventListeners as DATA events. Control events go through
 * the nested listener to HandleDceEvent. Writes to Dcd, Dsr and Ri travel the other way as
 * RemoteDceEvents.
 */
using TcpSerSharp.hayes;
using TcpSerSharp.hayes.remote;
using TcpSerSharp.io;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Socket = System.Net.Sockets.Socket;
using log4net;

namespace TcpSerSharp.tcpser4j;

/// <summary>
/// Network-side DCE port: data read from the socket is reported to listeners as DATA events, the
/// forwarder's signals set DCD, DTR, DSR or RI, and setting DCD, DSR or RI sends a RemoteDceEvent
/// through the remote DCE output stream.
/// </summary>
public class RemoteDcePort : IDcePort, IModemPort
{
    private static ILog _log = log4net.LogManager.GetLogger(typeof(RemoteDcePort));
    private Thread _thread;
    private int _iPort;
    private string _sHost;
    private int _iSpeed;
    private Socket _sock;
    private Stream _is;
    private RemoteDceOutputStream _os;
    private CheckedOutputStream _cos;
    private IRemoteDceEventListener _dceEventListener;
    private int _Handshake;
    private NetworkStream _ns;
    /// <summary>
    /// Listeners are called in insertion order on the thread that raises the event, which for data
    /// is the reader thread.
    /// </summary>
    private System.Collections.ArrayList _listeners = new System.Collections.ArrayList();
    /// <summary>
    /// Last known signal levels. The public setters send each change with the previous level before
    /// overwriting the field.
    /// </summary>
    private bool _bRi = false;
    private bool _bDsr = false;
    private bool _bDtr = false;
    private bool _bDcd = false;

    public RemoteDcePort(string host, int port, int speed)
    {
            this._dceEventListener = new RemoteDceListener(this);
            
        this._sHost = host;
        this._iPort = port;
        this._iSpeed = speed;

        // Open must run before the streams are built, because they wrap the network stream it
        // creates. If it throws, construction fails.
        this.Open();

        this._os = new RemoteDceOutputStream(this._ns);
        this._cos = new CheckedOutputStream(this._os);
        
        // The reader thread is only created here. Nothing reads from the socket until Start is
        // called.
        this._thread = new Thread(new ThreadStart(this.Run))
        {
            IsBackground = true
        };
    }

    protected internal virtual void HandleDceEvent(RemoteDceEvent @event)
    {
        // Only the four control-line types are handled, and any other type is ignored. DCD, DSR
        // and RI go through their public setters, so each such incoming change is also sent back
        // out as a RemoteDceEvent. DTR only updates the stored level.
        switch (@event.EventType)
        {
            case TcpSerSharp.hayes.remote.RemoteDceEvent.DCD:
                    this.Dcd = @event.NewValue;
                break;
            case TcpSerSharp.hayes.remote.RemoteDceEvent.DTR:
                    this.Dtr = @event.NewValue;
                break;
            case TcpSerSharp.hayes.remote.RemoteDceEvent.DSR:
                    this.Dsr = @event.NewValue;
                break;
            case TcpSerSharp.hayes.remote.RemoteDceEvent.RI:
                    this.Ri = @event.NewValue;
                break;
        }
    }

    private void Open()
    {
        try
        {
            this._sock = new Socket(SocketType.Stream, ProtocolType.Tcp);

            // Only the first address DNS returns is tried. If there is none, the null address
            // makes the endpoint constructor throw, and that lands in the catch below.
            this._sock.Connect(
                new IPEndPoint(
                    Dns.GetHostAddresses(this._sHost).FirstOrDefault(), this._iPort)
            );
            this._ns = new NetworkStream(this._sock, true);
        }
        catch (Exception e)
        {
            // Every failure, a refused connection included, is reported as the same PortException
            // after the partly built socket is closed.
            RemoteDcePort._log.Error(e);
            this._sock?.Close();
            throw new PortException("Host unknown", e);
        }
    }

    public virtual void Run()
    {
        Stream inputStream = null;
        var buf = new byte[1024];
        try
        {
            while (this._sock != null)
            {
                try
                {
                    int c;
                    try
                    {
                        // The remote stream pulls control frames out of the byte stream and
                        // reports them to the listener added next. It is stored in _is, so
                        // InputStream returns null until this point.
                        RemoteDceInputStream remote = new RemoteDceInputStream(this._ns);
                        remote.AddEventListener(this._dceEventListener);
                        inputStream = this._is = remote;
                        // Bytes are read and dispatched one at a time. Each DATA event carries the
                        // shared buffer with a count of 1, so a listener must use the byte before
                        // returning, because the next read overwrites it.
                        while ((c = inputStream.Read(buf, 0, 1)) > 0)
                        {
                            this.SendEvent(new DceEvent(this, DceEvent.DATA, false, true, buf, c));
                        }
                    }
                    catch (Exception e)
                    {
                        RemoteDcePort._log.Error(e);
                    }
                    finally
                    {
                        // After this the field is null, which ends the outer loop.
                        this._sock.Close();
                        this._cos.OutputStream = null;
                        this._sock = null;
                    }
                }
                catch (IOException e)
                {
                    RemoteDcePort._log.Error(e);
                }
            }
        }
        catch (IOException e)
        {
            RemoteDcePort._log.Fatal("PipedInputStream creation failed", e);
        }

        RemoteDcePort._log.Debug("RemoteDCEPort shutting down");
    }

    public virtual bool Dcd
    {
        get
        {
            return this._bDcd;
        }
        set
        {
            // The event is sent on every assignment, even when the level does not change, and the
            // field is updated only after the send returns.
            this._os.SendEvent(
                new RemoteDceEvent(this, RemoteDceEvent.DCD, this._bDcd, value)
            );
            this._bDcd = value;
        }
    }
    /// <summary>
    /// Private, so DTR changes only through incoming remote events, and unlike the other signals a
    /// change is not sent anywhere.
    /// </summary>
    private bool Dtr
    {
        get
        {
            return this._bDtr;
        }
        set
        {
            this._bDtr = value;
        }
    }

    public virtual void AddEventListener(IDceEventListener lsnr)
    {
            this._listeners.Add(lsnr);
    }

    public virtual void RemoveEventListener(IDceEventListener listener)
    {
            if (this._listeners.Contains(listener))
            {
                this._listeners.Remove(listener);
            }
    }

    /// <summary>
    /// The public setter ignores its value. Only a call through IModemPort stores it in _Handshake.
    /// </summary>
    public virtual int Handshake
    {
        set
        {}
    }

    int IModemPort.Handshake
    {
        set => this._Handshake = value;
    }

    public void Start()
    {
        this._thread.Start();
    }

    public virtual Stream InputStream
    {
        get
        {
            return this._is;
        }
    }

    public CheckedOutputStream OutputStream => this._cos;
    public Stream Stream => InputStream;

    public virtual int Speed
    {
        get
        {
            return this._iSpeed;
        }
    }

    /// <summary>
    /// Dispatch is synchronous, so a slow listener stalls the thread that raised the event.
    /// </summary>
    private void SendEvent(DceEvent @event)
    {
            if (this._listeners.Count > 0)
            {
                for (int i = 0; i < this._listeners.Count; i++)
                {
                    ((IDceEventListener) this._listeners[i]).DceEvent(@event);
                }
            }
    }

    public virtual bool Dsr
    {
        get {
            return this._bDsr;
        }
        set {
            this._os.SendEvent(
                new RemoteDceEvent(
                    this,
                    RemoteDceEvent.DSR,
                    this._bDsr, value)
            );
            this._bDsr = value;
        }
    }
    
    /// <summary>
    /// Through IDcePort, DTR is read-only and shows the level last set by a remote event.
    /// </summary>
    bool IDcePort.Dtr => this._bDtr;

    public virtual bool Ri
    {
        get
        {
            return this._bRi;
        }
        set {
            this._os.SendEvent(
                new RemoteDceEvent(
                    this, RemoteDceEvent.RI,
                    this._bRi, value)
            );
            this._bRi = value;
        }
    }

    /// <summary>
    /// Forwards each event from the remote input stream to the owning port's HandleDceEvent.
    /// </summary>
    private class RemoteDceListener : IRemoteDceEventListener
    {
        internal RemoteDcePort Source;

        public RemoteDceListener(RemoteDcePort port)
        {
            this.Source = port;
        }

        public virtual void SerialEvent(RemoteDceEvent @event)
        {
            this.Source.HandleDceEvent(@event);
        }
    }
}
