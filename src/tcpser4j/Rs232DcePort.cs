/*
 * Exposes a local serial port as the DCE side of a link, mapping modem signals onto the physical
 * pins through the base class's SerialPort. Writing DCD drives the DTR output pin, and DTR is read
 * from the DSR input pin, as on a crossed cable; DSR and RI are only kept in fields. Pin and data
 * notifications from the base class become DceEvents for the registered listeners.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;
using TcpSerSharp.hayes;
using TcpSerSharp.io;

namespace TcpSerSharp.tcpser4j;

public class Rs232DcePort : AbstractRs232Port, IDcePort, IModemPort
{
    private bool _bRi;
    private bool _bDsr;
    private int _Handshake;
    private ArrayList _listeners = new ArrayList();

    public Rs232DcePort(String port, int speed, int bits, StopBits stopBits, Parity parity)
        : base(port, speed, bits, stopBits, parity)
    {
    }

    public Rs232DcePort(String port, int speed) : base(port, speed)
    {
    }

    #region IDcePort implementations

    public virtual bool Dcd {
        get => this.SerialPort.DtrEnable;
        set => this.SerialPort.DtrEnable = value;
    }

    public virtual bool Dtr => this.SerialPort.DsrHolding;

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

    public virtual bool Dsr {
        get => this._bDsr;
        set => this._bDsr = value;
    }

    public virtual bool Ri {
        get => this._bRi;
        set => this._bRi = value;
    }

    /// <summary>
    /// This auto-property and the explicit IModemPort setter, which writes _Handshake, keep
    /// separate values.
    /// </summary>
    public int Handshake { get; set; }

    public Stream Stream => InputStream;

    int IModemPort.Handshake
    {
        set => this._Handshake = value;
    }

    #endregion
        
    /// <summary>
    /// Only DSR pin changes produce an event. It reports the opposite of the current level as the
    /// old value and the current level as the new one.
    /// </summary>
    protected internal override void SerialPortOnPinChanged(object sender,
        SerialPinChangedEventArgs e)
    {
        int eventType = 0;

        switch (e.EventType)
        {
            case SerialPinChange.DsrChanged:
                eventType = TcpSerSharp.hayes.DceEvent.DSR;
                break;
            default:
                eventType = 0;
                break;
        }

        if (eventType != 0)
        {
            if (this._listeners.Count > 0)
            {
                DceEvent evt = new DceEvent(
                    this, eventType,
                    !SerialPort.DsrHolding, SerialPort.DsrHolding,
                    new byte[1024], 0);

                for (int i = 0; i < this._listeners.Count; i++)
                {
                    ((IDceEventListener) this._listeners[i]).DceEvent(evt);
                }
            }
        }
    }

    /// <summary>
    /// Only character data produces an event, and it carries an empty buffer with a count of zero.
    /// Listeners must read the bytes themselves from the port's input stream.
    /// </summary>
    protected internal override void HandleEvent(object sender, SerialDataReceivedEventArgs e)
    {
        if (e.EventType == SerialData.Chars)
        {
            var evt = new DceEvent(
                this, DceEvent.DATA,
                false, true, new byte[1024], 0);

            for (int i = 0; i < this._listeners.Count; i++)
            {
                ((IDceEventListener) this._listeners[i]).DceEvent(evt);
            }
        }
    }
}
