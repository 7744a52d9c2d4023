/*
 * Tests the Telnet (NVT) and remote-DCE stream wrappers, checking both the data read out and the
 * control bytes they write, and tests host:port parsing. Input comes through a one-byte-per-read
 * stream, so every escape and negotiation sequence is split across reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TcpSerSharp.hayes.remote;
using TcpSerSharp.io.nvt;
using TcpSerSharp.net;
using Xunit;

namespace TcpSerSharp.Tests
{
    public class StreamTests : IRemoteDceEventListener
    {
        // Hands out one byte per Read, as a slow socket may.
        class Trickle(byte[] b) : MemoryStream(b)
        {
            public override int Read(byte[] a, int o, int c) => base.Read(a, o, Math.Min(c, 1));
        }

        List<string> _events = new List<string>();

        /// <summary>
        /// Logs each event as type:old&gt;new so a whole sequence can be compared in one assert.
        /// </summary>
        void IRemoteDceEventListener.SerialEvent(RemoteDceEvent e) => _events.Add($"{e.EventType}:{e.OldValue}>{e.NewValue}");

        static byte[] ReadAll(Stream s)
        {
            var got = new MemoryStream();
            var buf = new byte[16];
            int n;
            while ((n = s.Read(buf, 0, buf.Length)) > 0)
                got.Write(buf, 0, n);
            // Once the stream is exhausted, a further Read must still return 0.
            Assert.Equal(0, s.Read(buf, 0, buf.Length));
            return got.ToArray();
        }

        [Fact]
        public void TelnetNegotiationIsAnsweredAndOnlyDataIsRead()
        {
            // The first IAC was consumed by the caller: WILL ECHO follows.
            byte[] wire = { 251, 1, 255, 251, 5, (byte)'a', 255, 253, 3, 255, 253, 1, 255, 255,
                255, 250, 24, 255, 255, (byte)'x', 255, 240, 255, 241, 255, 252, 1, 255, 254, 3, (byte)'b' };
            var answers = new MemoryStream();
            var nvt = new NvtInputStream(new Trickle(wire), answers, new NvtConfig(), true);
            // 255 255 is escaped data, while the subnegotiation (250 to 240) and the NOP (241)
            // yield nothing.
            Assert.Equal(new byte[] { (byte)'a', 255, (byte)'b' }, ReadAll(nvt));
            // DO ECHO answers WILL ECHO, DONT 5 refuses WILL 5, and WILL 3 and WONT 1 answer DO 3
            // and DO 1; the peer's own WONT and DONT get no reply.
            Assert.Equal(new byte[] { 255, 253, 1, 255, 254, 5, 255, 251, 3, 255, 252, 1 }, answers.ToArray());
        }

        [Fact]
        public void NvtOutputDoublesIac()
        {
            var os = new MemoryStream();
            // Offset 1 skips the 9, and each 255 written is doubled.
            new NvtOutputStream(os).Write(new byte[] { 9, 255, 1, 255 }, 1, 3);
            Assert.Equal(new byte[] { 255, 255, 1, 255, 255 }, os.ToArray());
        }

        [Fact]
        public void RemoteDceLinkCarriesDataAndSignals()
        {
            var wire = new MemoryStream();
            var os = new RemoteDceOutputStream(wire);
            os.Write(new byte[] { 1, 255, 2 }, 0, 3);
            os.SendEvent(new RemoteDceEvent(this, RemoteDceEvent.DCD, false, true));
            os.SendEvent(new RemoteDceEvent(this, RemoteDceEvent.DTR, true, false));
            os.SendEvent(new RemoteDceEvent(this, RemoteDceEvent.DCD, true, false));
            os.Write(new byte[] { 3 }, 0, 1);
            // Data 255 is doubled; a signal is 255 then its code (DCD 1, DTR 2), plus 0x80 when
            // the new state is true.
            Assert.Equal(new byte[] { 1, 255, 255, 2, 255, 0x81, 255, 2, 255, 1, 3 }, wire.ToArray());

            var rin = new RemoteDceInputStream(new Trickle(wire.ToArray()));
            rin.AddEventListener(this);
            Assert.Equal(new byte[] { 1, 255, 2, 3 }, ReadAll(rin));
            // Only the new state crosses the wire, so DTR, never raised on this link, reads back
            // as False>False.
            Assert.Equal(new[] { "1:False>True", "2:False>False", "1:True>False" }, _events);
        }

        [Theory]
        [InlineData("host")]
        [InlineData("host:x23")]
        [InlineData("host:70000")]
        public void HostAddressRejectsBadPort(string address)
        {
            // Rejected: no port, a non-numeric port, and a port past 65535.
            Assert.Throws<FormatException>(() => new HostAddress(address));
        }

        [Fact]
        public void HostAddressSplitsAtLastColon()
        {
            // The IPv6 host keeps its colons, and the space before the port is accepted.
            var ha = new HostAddress("::1: 6400");
            Assert.Equal("::1", ha.Host);
            Assert.Equal(6400, ha.Port);
        }
    }
}
