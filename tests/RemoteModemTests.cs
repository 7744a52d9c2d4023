/*
 * Checks Rs232Forwarder, which links a serial port to a TCP port, and the remote232 modem type,
 * which reaches a serial line through it.
 */
using System.Net.Sockets;
using TcpSerSharp.tcpser4j;
using Xunit;

namespace TcpSerSharp.Tests
{
    public class RemoteModemTests
    {
        [Fact]
        public void ForwarderLinksTheSerialPortBothWays()
        {
            using Pty pty = new Pty();
            int port = Harness.FreePort();
            new Rs232Forwarder(new Rs232DcePort(pty.ModemEnd, 38400), port);
            using Client dte = pty.Dte();
            // Two rounds show that a new remote connection works after the previous one closes.
            for (int i = 0; i < 2; i++)
            {
                using Client remote = new Client(port);
                // Two-byte sequences starting with 0xFF set the output lines: the test expects no
                // lines after the first and DTR after the second.
                remote.Send("\u00ff\u0001");
                pty.ExpectOutputs("");
                remote.Send("\u00ff\u0081x\u00ff\u00ffy");
                pty.ExpectOutputs("DTR");
                // A doubled 0xFF from the remote reaches the serial line as one byte, and a 0xFF
                // from the serial line is doubled toward the remote.
                dte.Expect("x\u00ffy");
                dte.Send("a\u00ffb");
                remote.Expect("a\u00ff\u00ffb");
                // DSR changes are reported to the remote as 0xFF followed by a status byte.
                pty.Inputs = i == 0 ? "DSR" : "";
                remote.Expect(i == 0 ? "\u00ff\u0082" : "\u00ff\u0002");
            }
        }

        [Fact]
        public void Remote232ModemServesTheForwardersSerialLine()
        {
            using Pty pty = new Pty();
            using Server server = new Server(), gone = new Server();
            int port = Harness.FreePort();
            new Rs232Forwarder(new Rs232DcePort(pty.ModemEnd, 38400), port);
            // Connects once, retrying until the forwarder listens, then closes.
            new Client(port).Dispose();
            Harness.Start("<Settings><ModemPool><Line port=\"0\"/><Modem type=\"remote232\" device=\"127.0.0.1:" + port
                + "\"/><Modem type=\"remote232\" device=\"127.0.0.1:" + gone.Port + "\"/></ModemPool></Settings>");
            // The second remote232 modem's connection is dropped at once; the pool must keep
            // serving the first.
            gone.Accept().Dispose();
            using Client dte = pty.Dte();
            dte.Send("ATE0\r");
            dte.Expect("OK\r\n");
            pty.ExpectOutputs("");
            dte.Send("ATD127.0.0.1:" + server.Port + "\r");
            dte.Expect("\r\nCONNECT\r\n");
            using Client host = server.Accept();
            // The call raises DTR on the serial line, and 0xFF from the host reaches the DTE as
            // one byte.
            pty.ExpectOutputs("DTR");
            host.Send("in\u00ff");
            dte.Expect("in\u00ff");
            dte.Send("out");
            host.Expect("out");
        }
    }
}
