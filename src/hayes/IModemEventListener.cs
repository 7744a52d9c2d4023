/*
 * Gets each ModemEvent that ModemCore fires, called synchronously while the modem holds its lock.
 */
namespace TcpSerSharp.hayes
{
    public interface IModemEventListener
    {
        void HandleEvent(ModemEvent @event);
    }
}
