/*
 * Makes the line port for each dial as a new TcpPort built from the dial command's data;
 * CaptiveLine only stores the port it is given.
 */
using TcpSerSharp.hayes;
using TcpSerSharp.hayes.cmd;

namespace TcpSerSharp.tcpser4j
{
    public class ExtLinePortFactory : ILinePortFactory
    {
        internal ILinePort Port = null;

        public virtual ILinePort CaptiveLine
        {
            set
            {
                Port = value;
            }
        }

        public virtual ILinePort CreateLinePort(DialCommand cmd)
        {
            return new TcpPort(cmd.Data);
        }
    }
}
