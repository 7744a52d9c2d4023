// Stand-in for the Topshelf service-host library: how to build, start and stop the service.
using System;

namespace Topshelf.ServiceConfigurators
{
    public class ServiceConfigurator<T> where T : class
    {
        internal Func<string, T> Factory;
        internal Action<T> Started;
        internal Action<T> Stopped;

        public void ConstructUsing(Func<string, T> factory)
        {
            Factory = factory;
        }

        public void WhenStarted(Action<T> start)
        {
            Started = start;
        }

        public void WhenStopped(Action<T> stop)
        {
            Stopped = stop;
        }
    }
}

namespace Topshelf.Logging
{
}
