// Stand-in for the Topshelf service-host library: keeps the service's name and its start and
// stop calls.
using System;
using Topshelf.ServiceConfigurators;

namespace Topshelf.HostConfigurators
{
    public class HostConfigurator
    {
        private string _name = "";
        private Action<string> _build;
        private Action _start;
        private Action _stop;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            ServiceConfigurator<T> service = new ServiceConfigurator<T>();
            configure(service);
            T instance = null;
            _build = name => instance = service.Factory(name);
            _start = () => service.Started(instance);
            _stop = () => service.Stopped(instance);
        }

        /// <summary>
        /// These three settings are ignored in this stub; Topshelf records them as the installed
        /// service's account, description and display name.
        /// </summary>
        public void RunAsLocalSystem()
        {
        }

        public void SetDescription(string description)
        {
        }

        public void SetDisplayName(string name)
        {
        }

        public void SetServiceName(string name)
        {
            _name = name;
        }

        internal void Start()
        {
            _build(_name);
            _start();
        }

        internal void Stop()
        {
            _stop();
        }
    }
}
