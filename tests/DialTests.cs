/*
 * Checks outgoing calls from an ip232 DTE: data passing both ways, Telnet negotiation by the
 * modem, the +++ escape with ATO and ATH, failed dials and the layered phone books. Each test
 * dials a local Server and accepts the call there.
 */
using Xunit;

namespace TcpSerSharp.Tests
{
    public class DialTests
    {
        [Fact]
        public void DialPassesBytesBothWaysUntilTheHostCloses()
        {
            using Server server = new Server();
            using Client dte = Harness.Modem();
            dte.Send("ATDT 127.0.0.1:" + server.Port + "\r");
            dte.Expect("\r\nCONNECT\r\n");
            using (Client host = server.Accept())
            {
                // A lone 0xFF from the host reaches the DTE unchanged, and bytes from the DTE pass
                // unchanged the other way.
                host.Send("W\u00ff+");
                Assert.Equal("W\u00ff", dte.Expect("+"));
                dte.Send("hi\u00ff\r");
                host.Expect("hi\u00ff\r");
            }
            // The host closing its side ends the call, and the modem returns to command mode.
            dte.Expect("\r\nNO CARRIER\r\n");
            dte.Send("AT\r");
            dte.Expect("\r\nOK\r\n");
        }

        [Fact]
        public void TelnetOptionsAreAnsweredAndOnlyDataReachesTheDte()
        {
            using Server server = new Server();
            using Client dte = Harness.Modem();
            dte.Send("ATD127.0.0.1:" + server.Port + "\r");
            dte.Expect("CONNECT\r\n");
            using Client host = server.Accept();
            // The host offers WILL echo, asks DO terminal-type, sends a doubled IAC between a and
            // b, and asks DO suppress-go-ahead.
            host.Send("\u00ff\u00fb\u0001\u00ff\u00fd\u0018a\u00ff\u00ffb\u00ff\u00fd\u0003");
            // The modem agrees to echo, refuses terminal-type and offers suppress-go-ahead.
            host.Expect("\u00ff\u00fd\u0001\u00ff\u00fc\u0018\u00ff\u00fb\u0003");
            // Only the data reaches the DTE, with the doubled 0xFF reduced to one.
            Assert.Equal("", dte.Expect("a\u00ffb"));
        }

        [Fact]
        public void EscapeKeepsTheCallOnlineResumesItAndHangupEndsIt()
        {
            using Server server = new Server();
            using Client dte = Harness.Modem(0, "<Initialization>S12=10</Initialization>");
            dte.Send("ATDT127.0.0.1:" + server.Port + "\r");
            dte.Expect("CONNECT\r\n");
            using Client host = server.Accept();
            System.Threading.Thread.Sleep(400);
            dte.Send("+++");
            // The escape characters are also passed on to the host.
            host.Expect("+++");
            Assert.Equal("", dte.Expect("\r\nOK\r\n"));
            dte.Send("ATO\r");
            dte.Expect("\r\nCONNECT\r\n");
            host.Send("back");
            dte.Expect("back");
            dte.Send("x+++");
            // With no silence before it, +++ gets no OK and the call stays online.
            Assert.Equal("", dte.Drain(600));
            System.Threading.Thread.Sleep(400);
            dte.Send("+++");
            dte.Expect("OK\r\n");
            dte.Send("ATH\r");
            dte.Expect("\r\nOK\r\n");
            host.WaitClosed();
        }

        [Fact]
        public void FailedDialsGiveErrorOrNoAnswer()
        {
            using Client dte = Harness.Modem();
            // An empty number gives ERROR; an address where nothing listens gives NO ANSWER.
            dte.Send("ATD \r");
            dte.Expect("\r\nERROR\r\n");
            dte.Send("ATDT127.0.0.1:" + Harness.FreePort() + "\r");
            dte.Expect("\r\nNO ANSWER\r\n");
            dte.Send("AT\r");
            dte.Expect("\r\nOK\r\n");
        }

        [Fact]
        public void PhoneBookLayersOverrideEachOther()
        {
            using Server global = new Server(), template = new Server(), own = new Server(), typed = new Server();
            // Three layers: the modem's own phone book, the template's, then the settings-wide
            // one. The nearer layer wins for the same number.
            string entry = "<Entry number=\"{0}\" value=\"127.0.0.1:{1}\"/>";
            using Client dte = Harness.Modem(0,
                "<PhoneBook>" + string.Format(entry, "c", own.Port) + "</PhoneBook>",
                "<PhoneBook>" + string.Format(entry, "B", template.Port) + string.Format(entry, "c", 1) + "</PhoneBook>",
                "<PhoneBook>" + string.Format(entry, " A ", global.Port) + string.Format(entry, "b", 1) + string.Format(entry, "c", 1) + "<Entry number=\"127.0.0.1:" + typed.Port + "\" value=\"\"/></PhoneBook>");
            // a matches the spaced upper-case A entry. The T and P prefixes and spaces are
            // dropped. c and b resolve through the nearer layers rather than to port 1. An entry
            // with an empty value leaves a typed address as dialed.
            foreach ((string name, Server server) in new[] { ("a", global), ("T b", template), ("P C", own), ("127.0.0.1:" + typed.Port, typed) })
            {
                dte.Send("ATD" + name + "\r");
                dte.Expect("\r\nCONNECT\r\n");
                server.Accept().Dispose();
                dte.Expect("\r\nNO CARRIER\r\n");
            }
        }
    }
}
