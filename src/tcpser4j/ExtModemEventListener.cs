/*
 * Passes every modem event to its action list, always with the direction code 2.
 */
using TcpSerSharp.hayes;
using TcpSerSharp.tcpser4j.actions;

namespace TcpSerSharp.tcpser4j
{
    public class ExtModemEventListener : IModemEventListener
    {
        internal EventActionList Actions;

        public ExtModemEventListener(EventActionList lists)
        {
            Actions = lists;
        }

        public virtual void HandleEvent(ModemEvent @event)
        {
            Actions.Execute(@event, 2);
        }
    }
}
