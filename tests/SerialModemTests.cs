/*
 * Checks modems on a serial device, here a pty with the test as the DTE: commands and calls, the
 * carrier line during a call with and without invertDCD, and hangup when the DTE drops DTR. The
 * modem's carrier detect appears on the pty's modem end as the DTR output line.
 */
using Xunit;

namespace TcpSerSharp.Tests
{
    public class SerialModemTests
    {
        private static string Serial(Pty pty, string attributes = "")
        {
            // attributes is inserted raw into the Modem element.
            return "<Modem type=\"rs232\" device=\"" + pty.ModemEnd + "\" " + attributes + "/>";
        }

        [Fact]
        public void SerialModemRunsCommandsAndCalls()
        {
            using Pty pty = new Pty();
            using Server server = new Server();
            Harness.Start("<Settings><ModemPool><Line port=\"0\"/>" + Serial(pty) + "</ModemPool></Settings>");
            using Client dte = pty.Dte();
            dte.Send("AT\r");
            // Echo is on here, so the command comes back before OK.
            Assert.Equal("AT\r", dte.Expect("\r\nOK\r\n"));
            dte.Send("ATDT127.0.0.1:" + server.Port + "\r");
            dte.Expect("\r\nCONNECT\r\n");
            using Client host = server.Accept();
            dte.Send("up");
            host.Expect("up");
            host.Send("down");
            dte.Expect("down");
        }

        [Fact]
        public void DcdFollowsTheCallAndInvertDcdTurnsItOver()
        {
            using Pty plain = new Pty(), inverted = new Pty();
            using Server server = new Server();
            Harness.Start("<Settings><ModemPool><Line port=\"0\"/>" + Serial(plain) + Serial(inverted, "invertDCD=\"true\"") + "</ModemPool></Settings>");
            // When idle, the plain modem shows no carrier and the inverted one shows it raised.
            plain.ExpectOutputs("");
            inverted.ExpectOutputs("DTR");
            // For each modem, the output line expected during the call and after the host ends it.
            foreach ((Pty pty, string up, string down) in new[] { (plain, "DTR", ""), (inverted, "", "DTR") })
            {
                using Client dte = pty.Dte();
                dte.Send("ATD127.0.0.1:" + server.Port + "\r");
                dte.Expect("CONNECT\r\n");
                using (Client host = server.Accept())
                {
                    pty.ExpectOutputs(up);
                }
                dte.Expect("NO CARRIER\r\n");
                pty.ExpectOutputs(down);
            }
        }

        [Fact]
        public void DroppingDtrHangsUp()
        {
            using Pty pty = new Pty();
            using Server server = new Server();
            Harness.Start("<Settings><ModemPool><Line port=\"0\"/>" + Serial(pty) + "</ModemPool></Settings>");
            // The DTE's DTR, seen as DSR on the modem end, is raised before the call.
            pty.Inputs = "DSR";
            using Client dte = pty.Dte();
            // Two commands in one write both run, in order.
            dte.Send("ATE0\rATD127.0.0.1:" + server.Port + "\r");
            dte.Expect("CONNECT\r\n");
            using Client host = server.Accept();
            pty.ExpectOutputs("DTR");
            // Dropping it hangs up: the host's connection closes and carrier goes.
            pty.Inputs = "";
            host.WaitClosed();
            pty.ExpectOutputs("");
            dte.Send("AT\r");
            // Echo stays off after the hangup, so nothing comes before OK.
            Assert.Equal("", dte.Expect("\r\nOK\r\n"));
        }
    }
}
