/*
 * Builds the line port for a parsed dial command; ModemCore.Dial treats a PortException from it as
 * no answer.
 */
using TcpSerSharp.hayes.cmd;

namespace TcpSerSharp.hayes
{
    public interface ILinePortFactory
    {
        ILinePort CreateLinePort(DialCommand cmd);
    }
}
