/*
 * Presents a local serial port as the line side of a modem. DSR, DTR and DCD map straight onto the
 * matching pins, and RI is always false. Pin changes and received data arrive through the base
 * class's overrides and go to the registered ILineEventListeners as LineEvents.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;
using TcpSerSharp.hayes;
using TcpSerSharp.io;

namespace TcpSerSharp.tcpser4j;

public class Rs232LinePort : AbstractRs232Port, ILinePort, IModemPort
{
    private ArrayList _listeners = new ArrayList();

    public Rs232LinePort(String port, int speed, int bits, StopBits stopBits, Parity parity) : base(port, speed, bits, stopBits, parity)
    {
    }

    public Rs232LinePort(String port, int speed) : base(port, speed)
    {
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

    public virtual bool Dsr => this.SerialPort.DsrHolding;

    public virtual bool Dtr {
        get => this.SerialPort.DtrEnable;
        set => this.SerialPort.DtrEnable = value;
    }

    public virtual bool Dcd => this.SerialPort.CDHolding;
    public virtual bool Ri => false;

    /// <summary>
    /// Only DSR and ring pin changes produce events. For DSR, whatever the local names suggest, the
    /// event's old value is the inverse of the current level and its new value is the current
    /// level. A ring is reported as going from false to true.
    /// </summary>
    protected internal override void SerialPortOnPinChanged(object sender, SerialPinChangedEventArgs e)
    {
        bool sigVal = false;
        bool oldVal = true;
        int eventType = 0;

        switch (e.EventType)
        {
            case SerialPinChange.DsrChanged:
                sigVal = !(oldVal = this.SerialPort.DsrHolding);
                eventType = TcpSerSharp.hayes.LineEvent.DSR;
                break;

            case SerialPinChange.Ring:
                sigVal = false;
                oldVal = true;
                eventType = TcpSerSharp.hayes.LineEvent.RINGING;
                break;

            default:
                eventType = 0;
                break;
        }

        if (eventType != 0)
        {
            if (this._listeners.Count > 0)
            {
                LineEvent evt = new LineEvent(
                    this, eventType, sigVal, oldVal, new byte[1024], 0);

                for (int i = 0; i < this._listeners.Count; i++)
                {
                    ((ILineEventListener) this._listeners[i]).LineEvent(evt);
                }
            }
        }
    }

    /// <summary>
    /// Incoming serial data is read here and raised as a DATA event carrying the bytes.
    /// </summary>
    protected internal override void HandleEvent(Object sender, SerialDataReceivedEventArgs serialDataReceivedEventArgs)
    {
        byte[] buf = new byte[1024];
        // At most 1024 bytes are taken per notification, so if 3000 bytes are waiting, this call
        // reads 1024. When nothing is waiting the count is 0 and no listener is called.
        int len = this.SerialPort.Read(buf, 0, Math.Min(buf.Length, this.SerialPort.BytesToRead));
        LineEvent evt = new LineEvent(this, LineEvent.DATA, false, true, buf, len);

        for (int i = 0; len > 0 && i < this._listeners.Count; i++)
        {
            ((ILineEventListener) this._listeners[i]).LineEvent(evt);
        }
    }

    public int Handshake { get; set; }

    /// <summary>
    /// The SerialPort's base stream is returned directly, so writes through it go straight to the
    /// device.
    /// </summary>
    public Stream Stream => SerialPort.BaseStream;
}
