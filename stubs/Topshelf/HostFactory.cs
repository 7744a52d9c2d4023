// Stand-in for the Topshelf service-host library (not served by the package registry): it runs
// the service in the console, starting it and stopping it on Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Topshelf.HostConfigurators;

namespace Topshelf
{
    public static class HostFactory
    {
        public static void Run(Action<HostConfigurator> configure)
        {
            HostConfigurator host = new HostConfigurator();
            configure(host);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stop.Set();
            }))
            {
                host.Start();
                stop.WaitOne();
                host.Stop();
            }
        }
    }
}
