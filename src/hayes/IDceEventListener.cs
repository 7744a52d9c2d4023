/*
 * Receives DceEvent notifications; ModemCore implements it for DTE data and DSR changes.
 */
namespace TcpSerSharp.hayes
{
    public interface IDceEventListener
    {
        void DceEvent(DceEvent @event);
    }
}
