/*
 * Receives LineEvent notifications; ModemCore implements it for line data, carrier and ringing.
 */
namespace TcpSerSharp.hayes
{
    public interface ILineEventListener
    {
        void LineEvent(LineEvent @event);
    }
}
