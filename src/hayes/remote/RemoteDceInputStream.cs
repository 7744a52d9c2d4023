/*
 * Decodes the remote-DCE byte stream. An ESCAPE byte marks the next byte as either a literal
 * ESCAPE data byte or a signal change, whose low seven bits give the signal number and whose ON
 * bit gives its new state. Decode keeps data bytes for the reader and consumes escape and signal
 * bytes. Signal remembers each signal's last state and calls a copy of the listener list, so a
 * listener can be added while events go out.
 */
using System.Collections.Generic;
using System.IO;
using log4net;
using TcpSerSharp.io;

namespace TcpSerSharp.hayes.remote
{
    /// <summary>
    /// Reads the remote-DCE link: Read returns the data bytes only, and each signal change calls
    /// the listeners with a RemoteDceEvent (its old value is the last one seen, first off).
    /// </summary>
    public class RemoteDceInputStream : DecodingInputStream
    {
        private static ILog _log = LogManager.GetLogger(typeof(RemoteDceInputStream));

        private readonly List<IRemoteDceEventListener> _listeners = new List<IRemoteDceEventListener>();
        /// <summary>
        /// One slot per seven-bit signal number, all starting false.
        /// </summary>
        private readonly bool[] _signals = new bool[0x80];
        /// <summary>
        /// Set after an ESCAPE byte, so an escape pair split across reads is still decoded.
        /// </summary>
        private bool _escape;

        public RemoteDceInputStream(Stream input) : base(input)
        {
        }

        public virtual void AddEventListener(IRemoteDceEventListener listener)
        {
            lock (this._listeners)
            {
                this._listeners.Add(listener);
            }
        }

        protected override bool Decode(byte b, out byte data)
        {
            data = b;
            if (this._escape)
            {
                this._escape = false;
                // Two ESCAPE bytes in a row stand for one ESCAPE data byte.
                if (b == RemoteDceOutputStream.ESCAPE)
                {
                    return true;
                }
                this.Signal(b & 0x7F, (b & RemoteDceOutputStream.ON) != 0);
                return false;
            }
            if (b == RemoteDceOutputStream.ESCAPE)
            {
                this._escape = true;
                return false;
            }
            return true;
        }

        private void Signal(int type, bool value)
        {
            RemoteDceEvent @event = new RemoteDceEvent(this, type, this._signals[type], value);
            this._signals[type] = value;
            _log.Debug("Remote signal " + type + " " + value);

            IRemoteDceEventListener[] listeners;
            lock (this._listeners)
            {
                // The listeners are copied under the lock and called outside it.
                listeners = this._listeners.ToArray();
            }

            foreach (IRemoteDceEventListener listener in listeners)
            {
                listener.SerialEvent(@event);
            }
        }
    }
}
