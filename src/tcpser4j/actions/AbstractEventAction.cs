using System;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using TcpSerSharp.hayes;

namespace TcpSerSharp.tcpser4j.actions
{
    /// <summary>
    /// An event action that writes to the stream of its direction: for a ModemCore source, the DCE
    /// port's (local) or the line's (remote); for an ILinePort source, that port's (remote).
    /// </summary>
    public abstract class AbstractEventAction : IEventAction
    {
        private static ILog _log = LogManager.GetLogger(typeof(AbstractEventAction));

        private int _direction;
        private int _action;
        private string _content;
        private int _iterations;
        private bool _async;

        public AbstractEventAction(int direction, int action, string content, int iterations, bool async)
        {
            this._direction = direction;
            this._action = action;
            this._content = content;
            this._iterations = iterations;
            this._async = async;
        }

        public virtual int Direction
        {
            get
            {
                return this._direction;
            }
        }

        public virtual int Action
        {
            get
            {
                return this._action;
            }
        }

        /// <summary>
        /// The action's content from config.xml (a file name, a command line, a type name).
        /// </summary>
        protected virtual string Content
        {
            get
            {
                return this._content;
            }
        }

        /// <summary>
        /// Does the work `iterations` times, on a new background thread when async. The stream is
        /// chosen now, so an async action writes to the port of the event even if it changes
        /// later. Failures are logged, never thrown.
        /// </summary>
        public virtual void Execute(ModemEvent ev)
        {
            try
            {
                Stream os = this.GetStream(ev);

                if (os == null)
                {
                    _log.Debug("No stream for direction " + this._direction + " of event " + ev.EventType);
                    return;
                }

                if (this._async)
                {
                    new Thread(() => this.Run(ev, os)) { IsBackground = true }.Start();
                }
                else
                {
                    this.Run(ev, os);
                }
            }
            catch (Exception e)
            {
                _log.Error("Event action " + this._content + " failed", e);
            }
        }

        /// <summary>
        /// One iteration of the action's work: write to os.
        /// </summary>
        protected abstract void ExecuteAction(ModemEvent ev, Stream os);

        /// <summary>
        /// The OutputStream of the port this action's direction names, or null when there is none.
        /// </summary>
        protected virtual Stream GetStream(ModemEvent ev)
        {
            if (ev.Source is ModemCore modem)
            {
                if (this._direction == 0)
                {
                    return modem.DcePort.OutputStream;
                }

                ILinePort line = modem.LinePort;
                return (line != null) ? line.OutputStream : null;
            }

            if (ev.Source is ILinePort port && this._direction == 1)
            {
                return port.OutputStream;
            }

            return null;
        }

        private void Run(ModemEvent ev, Stream os)
        {
            try
            {
                for (int i = 0; i < this._iterations; i++)
                {
                    this.ExecuteAction(ev, os);
                }
            }
            catch (Exception e)
            {
                _log.Error("Event action " + this._content + " failed", e);
            }
        }

        /// <summary>
        /// Builds the action of type content (assembly-qualified when outside the program): a class
        /// implementing IEventAction with a (direction, action, content, iterations, async)
        /// constructor. Failures are logged and give null.
        /// </summary>
        public static IEventAction InstantiateEventAction(int direction, int action, string content, int iterations, bool async)
        {
            try
            {
                Type type = Type.GetType(content);

                if (type == null || !type.IsClass || type.IsAbstract || !typeof(IEventAction).IsAssignableFrom(type))
                {
                    _log.Error(content + " is not a known IEventAction class");
                    return null;
                }

                ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(int), typeof(int), typeof(string), typeof(int), typeof(bool) });

                if (ctor == null)
                {
                    _log.Error(content + " has no (int, int, string, int, bool) constructor");
                    return null;
                }

                return (IEventAction)ctor.Invoke(new object[] { direction, action, content, iterations, async });
            }
            catch (Exception e)
            {
                _log.Error("Could not create event action " + content, e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return null;
            }
        }
    }
}
