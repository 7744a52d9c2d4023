using System;

namespace TcpSerSharp.io.nvt
{
    /// <summary>
    /// The telnet options this side agrees to: the remote may enable ECHO, SUPPRESS-GO-AHEAD and
    /// BINARY; this side will do SUPPRESS-GO-AHEAD and BINARY. All else is refused.
    /// </summary>
    public class NvtConfig
    {
        private const int BINARY = 0;
        private const int ECHO = 1;
        private const int SGA = 3;

        private readonly int[] _remoteOptions = { ECHO, SGA, BINARY };
        private readonly int[] _localOptions = { SGA, BINARY };

        public NvtConfig()
        {
        }

        /// <summary>
        /// True when the remote may enable the option (its WILL is answered with DO).
        /// </summary>
        public virtual bool AcceptsWill(int option)
        {
            return Array.IndexOf(this._remoteOptions, option) >= 0;
        }

        /// <summary>
        /// True when this side will enable the option (a DO is answered with WILL).
        /// </summary>
        public virtual bool AcceptsDo(int option)
        {
            return Array.IndexOf(this._localOptions, option) >= 0;
        }
    }
}
