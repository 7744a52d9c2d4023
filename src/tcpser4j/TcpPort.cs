/*
 * Presents a TCP connection as a modem line. One constructor dials out to a host and port. The
 * other wraps an accepted socket and starts a timer that raises ringing events until the call is
 * answered. After Start, the Run loop reads from the socket and switches to Telnet handling when
 * the first byte is IAC. It passes data to ILineEventListeners as DATA events. Setting Dtr false
 * ends the call: it stops ringing, drops DCD and closes the socket, which ends the reader.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TcpSerSharp.hayes;
using TcpSerSharp.io;
using TcpSerSharp.io.nvt;
using log4net;

namespace TcpSerSharp.tcpser4j;

public class TcpPort : ILinePort, IModemPort
{
    private static ILog _log = log4net.LogManager.GetLogger(typeof(TcpPort));
    private Thread _thread;
    private Socket _sock;
    private NvtOutputStream _os;
    private System.Threading.Timer _ringer;
    private int _Handshake;
    private NetworkStream _ns;
    private System.Collections.ArrayList _listeners = new System.Collections.ArrayList();
    /// <summary>
    /// DCD starts true, so the first drop to false raises a DCD event. The Dcd and Dtr getters
    /// report _bRunning, not these fields.
    /// </summary>
    private bool _bDcd = true;
    private bool _bDsr = false;
    private bool _bRunning = false;

    public TcpPort(String address)
    {
        // Address is host or host:port. For "abc:6400" the port is 6400, while for "abc:x" or
        // plain "abc" it stays 23.
        int i = address.IndexOf(":", StringComparison.Ordinal);
        String host;
        int port = 23;
        if (-1 < i)
        {
            host = address.Substring(0, i).Trim();
            try
            {
                port = Int32.Parse(address.Substring(i + 1).Trim());
            }
            catch (FormatException)
            {
                // fall back to default
            }
        }
        else
        {
            host = address;
        }

        try
        {
            // Only the first resolved address is tried. Any failure here, DNS included, is
            // reported as LineNotAnsweringException after the socket is closed.
            var sockAddr = new IPEndPoint(Dns.GetHostAddresses(host).FirstOrDefault(), port);
            this._sock = new Socket(
                sockAddr.AddressFamily,
                SocketType.Stream,
                ProtocolType.IP);
                
            this._sock.Connect(sockAddr);
            this._ns = new NetworkStream(this._sock, true);

            this._os = new NvtOutputStream(this._ns);
        }
        catch (Exception e)
        {
            TcpPort._log.Error(e);
            this._sock?.Close();
            throw new LineNotAnsweringException(
                "Connnection to " + host + " refused", e);
        }
            
        this._thread = new Thread(new ThreadStart(this.Run))
        {
                IsBackground = true
        };
    }
        
    public TcpPort(System.Net.Sockets.Socket socket)
    {
            this._ns = new NetworkStream(socket, true);
            this._sock = socket;

            try
            {
                this._os = new
                    NvtOutputStream(
                        this._ns);
                // Fires at once and then every 4000 ms. Each tick sends a RINGING event from false
                // to true, pauses one second on the timer thread, then sends one from true to
                // false. Ringing continues until the Dtr setter or an empty first read disposes
                // the timer.
                this._ringer =
                    new
                        System.Threading.Timer(
                            state =>
                            {
                                this.SendEvent(
                                    new LineEvent(this, LineEvent.RINGING,
                                        false, true, new byte[1024],
                                        0));
                                try
                                {
                                    Thread.Sleep(1000);
                                }
                                catch (ThreadInterruptedException)
                                {
                                }
                                    
                                this.SendEvent(
                                    new LineEvent(this, LineEvent.RINGING,
                                        true, false, new byte[1024], 0));
                            }, null, 0, 4000);
            }
            catch (IOException e)
            {
                _log.Error(e);
                throw new PortException("IO Error", e);
            }
            // As in the other constructor, reading begins only when Start is called.
            this._thread = new Thread(new ThreadStart(this.Run))
            {
                IsBackground = true
            };
    }
        
    /// <summary>
    /// The first byte decides the protocol. If it is IAC, the stream is wrapped for Telnet
    /// negotiation; otherwise that first byte is passed to listeners as data.
    /// </summary>
    public virtual void Run()
    {
        var buffer = new byte[1024];
        Stream inputStream;
        int read = 0;

        this._bRunning = true;
        try
        {
            inputStream = this._ns;
            read = inputStream.ReadByte();
            // IAC as the first byte means the peer speaks Telnet. The wrapped stream handles
            // negotiation, and that byte is not delivered as data.
            if (read == NvtCommands.IAC)
            {
                inputStream = new NvtInputStream(
                    inputStream, this._ns, new NvtConfig(), true);
                this._os = new NvtOutputStream(this._ns);
            } else if (read <= -1)
            {
                if (this._ringer != null)
                {
                    this._ringer.Dispose();
                }
            }
            else
            {
                this.SendEvent(new LineEvent(this, LineEvent.DATA, false, true, new byte[] { (byte)read }, 1));
            }
                
            // The same buffer is reused for every event, so listeners must finish with the bytes
            // before returning.
            while (this._bRunning && this._sock.Connected && (read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                TcpPort._log.Debug(Encoding.Latin1.GetString(
                    buffer, 0, read));
                this.SendEvent(new LineEvent(
                    this, LineEvent.DATA, false, true, buffer, read));
            }

            // Any normal end of the loop, a closed peer included, hangs up through the Dtr setter.
            this.Dtr = false;
        }
        catch (IOException e)
        {
            TcpPort._log.Error(e);
            this.Dtr = false;
        }
    }

    public virtual bool Dsr
    {
        // Reads always return true. The setter only records the level and raises a DSR event when
        // it changes.
        get => true;

        set {
            if (this._bDsr != value)
            {
                this.SendEvent(new LineEvent(
                    this, LineEvent.DSR, this._bDsr, value, new byte[1024], 0));
                this._bDsr = value;
            }
        }
    }

    public virtual bool Dcd {
        get => this._bRunning;
        set {
            if (this._bDcd != value)
            {
                this.SendEvent(new LineEvent(
                    this, LineEvent.DCD, this._bDcd, value, new byte[1024], 0));
                this._bDcd = value;
            }
        }
    }

    /// <summary>
    /// Trace for a call that ends while running: false differs from _bRunning true, so Dsr is set
    /// false, with no event if it already was. The ringer is then disposed, _bRunning becomes
    /// false, DCD drops from true to false with an event, and the socket closes. Setting true,
    /// whether before Start or while running, stops ringing without closing anything.
    /// </summary>
    public virtual bool Dtr {
        get => this._bRunning;
        set {
            if (this._bRunning != value)
            {
                this.Dsr = value;
            }
            if (this._bRunning  || ! this._thread.IsAlive)
            {
                if (this._ringer != null)
                {
                    this._ringer.Dispose();
                }

                if (!value)
                {
                    this._bRunning = false;
                    this.Dcd = value;

                    try
                    {
                        // Closing the socket makes the reader's blocked Read return or throw,
                        // which ends Run.
                        this._sock.Close();
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine(e);
                        Console.Write(e.StackTrace);
                    }
                }
            }
        }
    }

    public virtual void AddEventListener(ILineEventListener lsnr)
    {
            this._listeners.Add(lsnr);
    }

    public virtual void RemoveEventListener(ILineEventListener listener)
    {
            if (this._listeners.Contains(listener))
            {
                this._listeners.Remove(listener);
            }
    }

    private void SendEvent(LineEvent @event)
    {
            if (this._listeners.Count > 0)
            {
                for (int i = 0; i < this._listeners.Count; i++)
                {
                    ((ILineEventListener) this._listeners[i]).LineEvent(@event);
                }
            }
    }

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

    public virtual Stream InputStream => this._ns;

    /// <summary>
    /// Each access builds a new wrapper over the network stream.
    /// </summary>
    public virtual CheckedOutputStream OutputStream => new CheckedOutputStream(_ns);
    public Stream Stream => this._ns;

    public virtual int Speed => 0;
    public virtual bool Ri => false;
}
