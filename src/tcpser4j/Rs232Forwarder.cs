/*
 * Bridges a local DCE port to one TCP client at a time on a listening port. Serial DATA events
 * make HandleDceEvent read the port's input stream and forward the bytes through a
 * RemoteDceOutputStream, whose checked target is the current client's network stream. DSR changes
 * are forwarded as remote DTR events. The background Run loop accepts clients and writes their
 * data to the serial port. It hands control events to HandleRdceEvent, which applies only DCD.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TcpSerSharp.hayes;
using TcpSerSharp.hayes.remote;
using TcpSerSharp.io;
using log4net;

namespace TcpSerSharp.tcpser4j;

public class Rs232Forwarder
{
    private static ILog _log = log4net.LogManager.GetLogger(typeof(Rs232Forwarder));
    private Thread _thread;
    private IDcePort _dcePort;
    private TcpListener _listenSock;
    private RemoteDceOutputStream _os;
    private CheckedOutputStream _cos;
    private Stream _is;
    private IDceEventListener _dceEventListener;
    private IRemoteDceEventListener _rdceEventListener;
    private NetworkStream _ns;
    private byte[] _data = new byte[1024];
        
    public Rs232Forwarder(IDcePort dcePort, int ipPort)
    {
            
        this._dceEventListener = new DceListener(this);
        this._rdceEventListener = new RemoteDceListener(this);
            
        this._dcePort = dcePort;
        try
        {
            this._listenSock = new TcpListener(new IPEndPoint(IPAddress.Any, ipPort));
            this._dcePort.AddEventListener(this._dceEventListener);
            this._dcePort.Start();
            this._is = new LogStream(dcePort.InputStream, "Serial In");
            // Created without a target. Run attaches each client's network stream and detaches it
            // when the client leaves.
            this._cos = new CheckedOutputStream();

            this._os = new RemoteDceOutputStream(new LogStream(this._cos, "TCP/IP Out"));

            this._thread = new Thread(new ThreadStart(this.Run))
            {
                IsBackground = true
            };
            // The listener is only started inside Run, so a port already in use fails on the
            // background thread and is logged there rather than thrown from this constructor.
            this._thread.Start();
        }
        catch (IOException e)
        {
            Rs232Forwarder._log.Fatal(
                "Could not listen to port " + ipPort, e);
            throw e;
        }
        catch (Exception e)
        {
            Rs232Forwarder._log.Fatal("Could not add listener to serial port", e);
            throw e;
        }
    }

    protected internal virtual void HandleRdceEvent(RemoteDceEvent @event)
    {
        switch (@event.EventType)
        {
            // Only DCD from the remote side changes the local port. Other remote signals are
            // ignored.
            case RemoteDceEvent.DCD:
                this._dcePort.Dcd = @event.NewValue;
                break;
        }
    }

    protected internal virtual void HandleDceEvent(DceEvent @event)
    {
        switch (@event.EventType)
        {
            case DceEvent.DATA:
                try
                {
                    // The event's own buffer is not used. The bytes come from the port's input
                    // stream, up to 1024 per event.
                    int c = this._is.Read(_data, 0, this._data.Length);
                    this._os.Write(_data, 0, c);
                }
                catch (IOException e)
                {
                    Rs232Forwarder._log.Error(e);
                }
                break;
            // The local DSR level is sent to the remote end as its DTR, keeping the event's old
            // and new values.
            case DceEvent.DSR:
                this._os.SendEvent(
                    new RemoteDceEvent(
                        this,
                        RemoteDceEvent.DTR,
                        @event.OldValue,
                        @event.NewValue)
                );
                break;
        }
    }

    public virtual void Run()
    {
        var buf = new byte[1024];
        try
        {
            var remoteIs = new LogStream(this._dcePort.Stream, "Serial Out");
            Socket tcp;
            while (true)
            {
                // The listener is started again before each accept, so clients are served one
                // after another. A second client waits until the first disconnects.
                this._listenSock.Start();
                tcp = this._listenSock.AcceptSocket();
                this._ns = new NetworkStream(tcp, true);
                var remDce = new RemoteDceInputStream(new LogStream(this._ns, "TCP/IP In"));
                remDce.AddEventListener(this._rdceEventListener);

                // From here on, serial data and DSR changes go to this client.
                this._cos.OutputStream = this._ns;

                try
                {
                    int c;
                    // The loop ends when the client closes (Read returns 0) or on IOException.
                    while ((c = remDce.Read(buf, 0, 1024)) > 0)
                    {
                        remoteIs.Write(buf, 0, c);
                        Rs232Forwarder._log.Debug("Got here");
                    }
                }
                catch (IOException e)
                {
                    Rs232Forwarder._log.Info("Socket closed", e);
                }

                // Closing the socket and clearing the target ends forwarding to this client before
                // the next accept.
                tcp.Close();
                this._cos.OutputStream = null;
            }
        }
        catch (IOException e)
        {
            Rs232Forwarder._log.Fatal("Network Error", e);
        }
        catch (Exception e)
        {
            Rs232Forwarder._log.Fatal("Could not add listener to remote stream", e);
        }
    }
        
    /// <summary>
    /// Expects a device name and a speed. The listening TCP port is always 32000.
    /// </summary>
    public static void main(string[] args)
    {
        if (2 > args.Length)
        {
            System.Console.Error.WriteLine("Usage: org.elvenia.tcpser4j.RS232Forwarder port_device speed");
                
        }
        else
        {
            try
            {
                IDcePort dcePort = new Rs232DcePort(args[0], Int32.Parse(args[1]));
                var rsf = new Rs232Forwarder(dcePort, 32000);

                object lock_obj = new Object();
                lock (lock_obj)
                {
                    // Nothing else can pulse this local object, so the main thread stays parked
                    // while the background thread serves clients.
                    Monitor.Wait(lock_obj);
                }
                    
            }
            catch (Exception e)
            {
                Rs232Forwarder._log.Fatal(e);
            }
        }
    }

    private class DceListener : IDceEventListener
    {
        public Rs232Forwarder Source;

        public DceListener(Rs232Forwarder source)
        {
            this.Source = source;
        }

        public virtual void DceEvent(DceEvent @event)
        {
            this.Source.HandleDceEvent(@event);
        }
    }

    private class RemoteDceListener : IRemoteDceEventListener
    {
        public Rs232Forwarder Source;

        public RemoteDceListener(Rs232Forwarder source)
        {
            this.Source = source;
        }

        public virtual void SerialEvent(RemoteDceEvent @event)
        {
            this.Source.HandleRdceEvent(@event);
        }
    }
}
