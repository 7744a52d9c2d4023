/*
 * Base for RS-232 ports built on System.IO.Ports.SerialPort. The constructor configures the port
 * but leaves it closed. Start attaches the subclass's data and pin-change handlers and then opens
 * the port, so the streams exposed here are usable only after a successful Start. Subclasses
 * supply the two event handlers, which SerialPort raises on its own threads.
 */
using System;
using System.IO.Ports;
using TcpSerSharp.io;
using log4net;

namespace TcpSerSharp.tcpser4j
{
    public abstract class AbstractRs232Port
    {
        protected internal SerialPort SerialPort;

        private static ILog _log = LogManager.GetLogger(typeof(AbstractRs232Port));

        /// <summary>
        /// These codes equal the numeric values of the None, Odd and Even members of
        /// System.IO.Ports.Parity.
        /// </summary>
        public const int ParityNone = 0;
        public const int ParityEven = 2;
        public const int ParityOdd = 1;

        public AbstractRs232Port(string port, int speed, int bits, StopBits stopBits, Parity parity)
        {
            // The port defaults to DTR asserted and to both RTS/CTS and XON/XOFF flow control; the
            // Handshake setter can change the flow control later.
            SerialPort = new SerialPort(port, speed)
            {
                DataBits = bits,
                StopBits = stopBits,
                Parity = parity,
                DtrEnable = true,
                Handshake = System.IO.Ports.Handshake.RequestToSendXOnXOff
            };
        }

        /// <summary>
        /// Hooks the data and pin events and opens the port; an error here is logged, not thrown.
        /// </summary>
        public virtual void Start()
        {
            try
            {
                SerialPort.DataReceived += new SerialDataReceivedEventHandler(HandleEvent);
                SerialPort.PinChanged += new SerialPinChangedEventHandler(SerialPortOnPinChanged);
                SerialPort.Open();
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        protected internal abstract void SerialPortOnPinChanged(object sender, SerialPinChangedEventArgs serialPinChangedEventArgs);
        protected internal abstract void HandleEvent(object sender, SerialDataReceivedEventArgs serialDataReceivedEventArgs);

        /// <summary>
        /// Shorthand for 8 data bits, one stop bit and no parity.
        /// </summary>
        public AbstractRs232Port(string port, int speed) : this(port, speed, 8, StopBits.One, Parity.None)
        {
        }

        public virtual int Handshake
        {
            set
            {
                try
                {
                    // Zero turns flow control off, and every other value, negative ones included,
                    // selects RTS/CTS plus XON/XOFF. Errors from SerialPort are logged, not
                    // thrown.
                    switch (value)
                    {
                        case 0:
                            SerialPort.Handshake = System.IO.Ports.Handshake.None;
                            break;
                        default:
                            SerialPort.Handshake = System.IO.Ports.Handshake.RequestToSendXOnXOff;
                            break;
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
        }

        public virtual System.IO.Stream InputStream
        {
            get
            {
                return SerialPort.BaseStream;
            }
        }

        public virtual CheckedOutputStream OutputStream
        {
            get
            {
                // Each read of this property wraps BaseStream in a new CheckedOutputStream.
                return new CheckedOutputStream(SerialPort.BaseStream);
            }
        }

        public virtual int Speed
        {
            get
            {
                return SerialPort.BaudRate;
            }
        }
    }
}
