/*
 * Splits a "host:port" string at its last colon and requires the port to be plain decimal digits
 * from 1 to 65535; anything else throws FormatException.
 */
using System;
using System.Globalization;

namespace TcpSerSharp.net
{
    /// <summary>
    /// A "host:port" address. A missing or bad port throws FormatException.
    /// </summary>
    public class HostAddress
    {
        private string _host;
        private int _port;

        public HostAddress(string address)
        {
            // LastIndexOf keeps any colons in the host: "::1:23" gives host "::1" and port 23.
            int i = address.LastIndexOf(':');
            if (i < 0)
            {
                throw new FormatException("No port in address " + address);
            }

            this._host = address.Substring(0, i).Trim();
            // NumberStyles.None allows digits only, with no sign (spaces are trimmed first), so
            // "+23" fails. The host is not checked, so ":23" gives an empty host.
            if (!Int32.TryParse(address.Substring(i + 1).Trim(), NumberStyles.None,
                    CultureInfo.InvariantCulture, out this._port) || this._port < 1 || this._port > 65535)
            {
                throw new FormatException("Bad port in address " + address);
            }
        }

        public virtual string Host
        {
            get
            {
                return this._host;
            }
        }

        public virtual int Port
        {
            get
            {
                return this._port;
            }
        }
    }
}
