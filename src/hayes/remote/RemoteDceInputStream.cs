using System;
using System.Collections.Generic;
using System.IO;
using log4net;

namespace TcpSerSharp.hayes.remote
{
    /// <summary>
    /// Reads the remote-DCE link: Read returns the data bytes only, and each signal change calls
    /// the listeners with a RemoteDceEvent (its old value is the last one seen, first off).
    /// </summary>
    public class RemoteDceInputStream : Stream
    {
        private static ILog _log = LogManager.GetLogger(typeof(RemoteDceInputStream));

        private readonly Stream _is;
        private readonly List<IRemoteDceEventListener> _listeners = new List<IRemoteDceEventListener>();
        private readonly bool[] _signals = new bool[0x80];
        private byte[] _raw = new byte[1024];
        private bool _escape;

        public RemoteDceInputStream(Stream input)
        {
            this._is = input;
        }

        public virtual void AddEventListener(IRemoteDceEventListener listener)
        {
            lock (this._listeners)
            {
                this._listeners.Add(listener);
            }
        }

        /// <summary>
        /// Blocks until at least one data byte is decoded; returns 0 only at the end of the stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return 0;
            }

            int len = 0;
            while (len == 0)
            {
                int read = this._is.Read(this._raw, 0, Math.Min(count, this._raw.Length));
                if (read <= 0)
                {
                    return 0;
                }

                for (int i = 0; i < read; i++)
                {
                    byte b = this._raw[i];
                    if (this._escape)
                    {
                        this._escape = false;
                        if (b == RemoteDceOutputStream.ESCAPE)
                        {
                            buffer[offset + len++] = b;
                        }
                        else
                        {
                            this.Signal(b & 0x7F, (b & RemoteDceOutputStream.ON) != 0);
                        }
                    }
                    else if (b == RemoteDceOutputStream.ESCAPE)
                    {
                        this._escape = true;
                    }
                    else
                    {
                        buffer[offset + len++] = b;
                    }
                }
            }

            return len;
        }

        private void Signal(int type, bool value)
        {
            RemoteDceEvent @event = new RemoteDceEvent(this, type, this._signals[type], value);
            this._signals[type] = value;
            _log.Debug("Remote signal " + type + " " + value);

            IRemoteDceEventListener[] listeners;
            lock (this._listeners)
            {
                listeners = this._listeners.ToArray();
            }

            foreach (IRemoteDceEventListener listener in listeners)
            {
                listener.SerialEvent(@event);
            }
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
