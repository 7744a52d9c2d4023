/*
 * Runs TcpSerial as a Topshelf-hosted service under the local system account, with construction,
 * start and stop wired to TcpSerial's constructor, Start and Stop; the service, display and
 * description names all read TcpSerSharp.
 */
using Topshelf;
using Topshelf.Logging;

using TcpSerSharp.tcpser4j;

namespace TcpSerSharp
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HostFactory.Run(x =>
            {
                x.Service<TcpSerial>(s =>
                {
                    s.ConstructUsing(name => new TcpSerial());
                    s.WhenStarted(tc => tc.Start());
                    s.WhenStopped(tc => tc.Stop());
                });
                x.RunAsLocalSystem();

                x.SetDescription("TcpSerSharp");
                x.SetDisplayName("TcpSerSharp");
                x.SetServiceName("TcpSerSharp");
            });
        }
    }
}
