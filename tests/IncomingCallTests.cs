/*
 * Checks incoming TCP calls on the pool's line port: ringing, manual and automatic answer, hangup
 * from either side, a caller leaving before the answer, stopping the service, ATA waiting for a
 * call, and the busy answer when every modem is in use.
 */
using System.IO;
using System.Net.Sockets;
using TcpSerSharp.tcpser4j;
using Xunit;

namespace TcpSerSharp.Tests
{
    public class IncomingCallTests
    {
        [Fact]
        public void RingAnswerAndHangupEitherSide()
        {
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line);
            using (Client caller = new Client(line))
            {
                // The longer timeout leaves room for the ring to arrive.
                dte.Expect("\r\nRING\r\n", 9000);
                dte.Send("ATA\r");
                dte.Expect("\r\nCONNECT\r\n");
                caller.Send("hello");
                dte.Expect("hello");
                dte.Send("back");
                caller.Expect("back");
                // Silence past the escape guard time before +++.
                System.Threading.Thread.Sleep(1100);
                dte.Send("+++");
                dte.Expect("OK\r\n");
                dte.Send("ATH\r");
                dte.Expect("\r\nOK\r\n");
                // ATH closes the caller's connection.
                caller.WaitClosed();
            }
            using (Client caller = new Client(line))
            {
                dte.Expect("RING", 9000);
                dte.Send("ATA\r");
                dte.Expect("CONNECT\r\n");
            }
            // This time the caller leaves after the answer, and the DTE gets NO CARRIER.
            dte.Expect("\r\nNO CARRIER\r\n");
        }

        [Fact]
        public void CallerLeavingBeforeTheAnswerFreesTheModem()
        {
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line);
            using (Client caller = new Client(line))
            {
                dte.Expect("\r\nRING\r\n", 9000);
            }
            // The first drain discards ring output already under way; the second shows that no
            // RING follows once the caller has gone.
            dte.Drain(1000);
            Assert.Equal("", dte.Drain(5000));
            using Client second = new Client(line);
            dte.Expect("\r\nRING\r\n", 9000);
            dte.Send("ATA\r");
            dte.Expect("\r\nCONNECT\r\n");
            second.Send("hello");
            dte.Expect("hello");
            dte.Send("back");
            second.Expect("back");
        }

        [Fact]
        public void StoppedServiceTakesNoMoreCalls()
        {
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line);
            using (Client caller = new Client(line))
            {
                dte.Expect("RING", 9000);
            }
            // Stop on a separate TcpSerial instance ends the running service, after which the line
            // port refuses connections.
            new TcpSerial().Stop();
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", line));
        }

        [Fact]
        public void AutoAnswerOnTheConfiguredRing()
        {
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line, "<Initialization>S0=2</Initialization>");
            using Client caller = new Client(line);
            dte.Expect("\r\nRING\r\n", 9000);
            // With S0=2 the modem answers on the second ring, with nothing between the two rings
            // or before CONNECT.
            Assert.Equal("", dte.Expect("\r\nRING\r\n", 9000));
            Assert.Equal("", dte.Expect("\r\nCONNECT\r\n"));
            caller.Send("x");
            dte.Expect("x");
        }

        [Fact]
        public void WaitingModemTakesTheCallAtOnceAndAByteEndsTheWait()
        {
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line);
            // ATA with no caller gives no result, and the modem waits.
            dte.Send("ATA\r");
            Assert.Equal("", dte.Drain());
            // Any byte from the DTE ends the wait with NO CARRIER.
            dte.Send("q");
            dte.Expect("\r\nNO CARRIER\r\n");
            dte.Send("ATA\r");
            Assert.Equal("", dte.Drain());
            using Client caller = new Client(line);
            // A caller arriving during the wait is connected at once, with no RING first.
            Assert.Equal("", dte.Expect("\r\nCONNECT\r\n", 2000));
        }

        [Fact]
        public void BusyCallerGetsTheBusyFileAndASecondModemRings()
        {
            int line = Harness.FreePort(), second = Harness.FreePort();
            // Passed as the template, so the busy action, which sends the file to the caller,
            // applies to both modems; the extra text opens a second ip232 modem on its own port.
            string busy = "<EventActionInfo type=\"file\" action=\"busy\" direction=\"remote\" content=\"busy.txt\"/>";
            using Client dte = Harness.Modem(line, "</Modem><Modem type=\"ip232\" device=\"" + second + "\">", busy);
            File.WriteAllText("busy.txt", "all lines busy");
            using Client dte2 = new Client(second);
            using Client first = new Client(line);
            // Each call takes the next free modem; the pauses let the previous call settle on its
            // modem first.
            dte.Expect("RING", 9000);
            System.Threading.Thread.Sleep(300);
            using Client caller = new Client(line);
            dte2.Expect("RING", 9000);
            System.Threading.Thread.Sleep(300);
            using Client refused = new Client(line);
            // With both modems in use, the third caller gets the busy file and is disconnected;
            // once the connection has closed, all of the file has arrived.
            refused.WaitClosed();
            Assert.Equal("all lines busy", refused.Drain(0));
        }
    }
}
