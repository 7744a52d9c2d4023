/*
 * Receives the RemoteDceEvent for each signal change that RemoteDceInputStream decodes.
 */
namespace TcpSerSharp.hayes.remote
{
    public interface IRemoteDceEventListener
    {
        void SerialEvent(RemoteDceEvent @event);
    }
}
