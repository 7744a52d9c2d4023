/*
 * Checks a captive modem: a serial device behind the ip232 modem that the program sets up at start
 * and answers when it rings, while TCP calls on the line still work. The pty's DTE end plays the
 * device's far side.
 */
using Xunit;

namespace TcpSerSharp.Tests
{
    public class CaptiveModemTests
    {
        /// <summary>
        /// CaptiveModem element for inside the Modem element, pointing at the pty's modem end.
        /// </summary>
        private static string Captive(Pty captive) => "<CaptiveModem type=\"rs232\" device=\"" + captive.ModemEnd + "\"/>";

        [Fact]
        public void CaptiveModemIsSetUpAtStart()
        {
            using Pty captive = new Pty();
            using Client far = captive.Dte();
            using Client dte = Harness.Modem(0, Captive(captive));
            // Nothing comes before the setup string, so it is the first thing sent to the device.
            Assert.Equal("", far.Expect("ATE0X0V0\r"));
            dte.Send("ATS0?\r");
            dte.Expect("000");
        }

        [Fact]
        public void CaptiveRingIsAnsweredAndTcpCallsStillCome()
        {
            using Pty captive = new Pty();
            using Client far = captive.Dte();
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line, Captive(captive));
            far.Expect("ATE0X0V0\r");
            // Raising RI on the captive line makes the DTE see RING.
            captive.Inputs = "RI";
            dte.Expect("\r\nRING\r\n");
            dte.Send("ATA\r");
            dte.Expect("\r\nCONNECT\r\n");
            // Answering raises DTR toward the captive device, and hanging up later drops it again.
            captive.ExpectOutputs("DTR");
            dte.Send("to far");
            far.Expect("to far");
            far.Send("to dte");
            dte.Expect("to dte");
            System.Threading.Thread.Sleep(1100);
            dte.Send("+++");
            dte.Expect("OK\r\n");
            dte.Send("ATH\r");
            dte.Expect("OK\r\n");
            captive.ExpectOutputs("");
            using (Client caller = new Client(line))
            {
                dte.Expect("RING", 9000);
                dte.Send("ATA\r");
                dte.Expect("CONNECT\r\n");
                caller.Send("tcp");
                dte.Expect("tcp");
            }
            dte.Expect("NO CARRIER\r\n");
            // RI has stayed raised through the TCP call; after clearing it the test still expects
            // another RING.
            captive.Inputs = "";
            dte.Expect("RING");
        }
    }
}
