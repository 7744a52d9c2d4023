using System.Collections.Generic;
using TcpSerSharp.hayes;

namespace TcpSerSharp.tcpser4j.actions
{
    /// <summary>
    /// An ordered list of event actions.
    /// </summary>
    public class EventActionList
    {
        private List<IEventAction> _actions = new List<IEventAction>();

        public EventActionList()
        {
        }

        /// <summary>
        /// A copy of list: adding to one does not change the other.
        /// </summary>
        public EventActionList(EventActionList list)
        {
            lock (list._actions)
            {
                this._actions.AddRange(list._actions);
            }
        }

        public virtual void Add(IEventAction action)
        {
            lock (this._actions)
            {
                this._actions.Add(action);
            }
        }

        /// <summary>
        /// Runs, in order, the actions for ev's type whose direction is direction; direction 2
        /// runs them in both directions.
        /// </summary>
        public virtual void Execute(ModemEvent ev, int direction)
        {
            IEventAction[] actions;

            lock (this._actions)
            {
                actions = this._actions.ToArray();
            }

            foreach (IEventAction action in actions)
            {
                if (action.Action == ev.EventType && (direction == 2 || action.Direction == direction))
                {
                    action.Execute(ev);
                }
            }
        }
    }
}
