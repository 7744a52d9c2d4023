/*
 * Checks the program as a whole: the built service started with and without a config, an ip232
 * modem that outlives another modem's failed port and an abruptly closed DTE, and the rules of
 * command parsing and result codes.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace TcpSerSharp.Tests
{
    public class CommandModeTests
    {
        [Fact]
        public void ServiceStartsFromConfigAndFailsFatallyWithoutOne()
        {
            int port = Harness.FreePort();
            string service = Path.Combine(System.AppContext.BaseDirectory, "TcpSerSharp.dll");
            // An in-process pool with echo off listens on port before the separate process runs.
            string dir = Harness.Start(Harness.Pool(port, 0, "<Initialization>E0</Initialization>"));
            // Without config.xml the separately started service prints a start line and then a
            // FATAL line, and the test then kills it.
            File.Delete(Path.Combine(dir, "config.xml"));
            ProcessStartInfo info = new ProcessStartInfo("dotnet", service) { WorkingDirectory = dir, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                Assert.Contains("Started application", p.StandardOutput.ReadLine());
                Assert.Contains("FATAL", p.StandardOutput.ReadLine());
                p.Kill();
            }

            // The in-process modem still answers, and a second DTE connection after the first
            // closes is served too.
            using (Client dte = new Client(port))
            {
                dte.Send("AT\r");
                Assert.Equal("", dte.Expect("\r\nOK\r\n"));
            }
            using (Client dte = new Client(port))
            {
                dte.Send("AT\r");
                dte.Expect("\r\nOK\r\n");
            }
        }

        [Fact]
        public void Ip232OutlivesATakenPortAndADteDroppingAbruptly()
        {
            using Server server = new Server(), taken = new Server();
            int port = Harness.FreePort();
            // The inserted text closes the first Modem element and opens a second ip232 modem on a
            // port the taken server already holds.
            Harness.Start(Harness.Pool(port, 0, "</Modem><Modem type=\"ip232\" device=\"" + taken.Port + "\">"));
            TcpClient dropped = Client.Connect(port);
            dropped.Client.Send(System.Text.Encoding.Latin1.GetBytes("ATD127.0.0.1:" + server.Port + "\r"));
            using Client host = server.Accept();
            System.Threading.Thread.Sleep(300);
            // A zero linger time drops the connection abruptly; the dialed call must then end,
            // which WaitClosed checks.
            dropped.Client.Close(0);
            host.WaitClosed();
            using Client next = new Client(port);
            next.Send("AT\r");
            next.Expect("OK\r\n");
        }

        [Fact]
        public void CommandLineRules()
        {
            int port = Harness.FreePort();
            Harness.Start(Harness.Pool(port));
            using (Client dte = new Client(port))
            {
                // Bytes before AT are echoed, and the command still runs.
                dte.Send("xyAT\r");
                Assert.Equal("xyAT\r", dte.Expect("\r\nOK\r\n"));
                dte.Send("ATE0\r");
                dte.Expect("\r\nOK\r\n");
                dte.Send("ATS0=2\r");
                dte.Expect("\r\nOK\r\n");
                dte.Send("ats0?\r");
                Assert.Equal("\r\n002\r\n", dte.Expect("\r\nOK\r\n"));
                // With ATV0, results become digits ending in a carriage return; the next lines
                // show OK as 0 and ERROR as 4.
                dte.Send("ATV0\r");
                dte.Expect("0\r");
                dte.Send("ATXE1\r");
                dte.Expect("4\r");
                // The backspace removes the 9, so S0 becomes 3.
                dte.Send("ATS0=9\b3\r");
                dte.Expect("0\r");
                dte.Send("ATS0?\r");
                // The register value keeps its three digits and its line ending in numeric mode.
                Assert.Equal("003\r\n", dte.Expect("0\r"));
                dte.Send("ATZ\r");
                dte.Expect("\r\nOK\r\n");
                // After ATZ, echo and verbose results are back and S0 is 0. Q1 quiets results, so
                // only the echo and the S0 value come, with no OK.
                dte.Send("ATS0?Q1\r");
                Assert.Equal("ATS0?Q1\r\r\n000\r\n", dte.Drain());
            }
        }
    }
}
