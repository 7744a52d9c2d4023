using TcpSerSharp.hayes;

namespace TcpSerSharp.tcpser4j.actions
{
    /// <summary>
    /// Something done when a modem event happens, toward the DTE (Direction 0, local) or the line
    /// (Direction 1, remote). Action is the ModemEvent type it answers.
    /// </summary>
    public interface IEventAction
    {
        int Direction { get; }

        int Action { get; }

        void Execute(ModemEvent ev);
    }
}
