/*
 * Byte values of the telnet commands that the NVT streams use to escape data and to negotiate or
 * skip options.
 */
namespace TcpSerSharp.io.nvt
{
    /// <summary>
    /// Telnet command bytes.
    /// </summary>
    public static class NvtCommands
    {
        public const int IAC = 255;
        public const int DONT = 254;
        public const int DO = 253;
        public const int WONT = 252;
        public const int WILL = 251;
        public const int SB = 250;
        public const int SE = 240;
    }
}
