using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TcpSerSharp.tcpser4j;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TcpSerSharp.Tests
{
    /// <summary>
    /// Starts the service as the program does (TcpSerial with a config.xml in the working folder)
    /// and gives the tests free ports and socket clients.
    /// </summary>
    public static class Harness
    {
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string Start(string settings)
        {
            string dir = Directory.CreateTempSubdirectory("tcpser").FullName;
            File.WriteAllText(Path.Combine(dir, "config.xml"), settings);
            Directory.SetCurrentDirectory(dir);
            new TcpSerial().Start();
            return dir;
        }

        /// <summary>
        /// Starts a pool with one ip232 modem and returns its DTE, echo off.
        /// </summary>
        public static Client Modem(int linePort = 0, string extra = "", string template = "", string phoneBook = "")
        {
            int port = FreePort();
            Start(Pool(port, linePort, extra, template).Replace("<Settings>", "<Settings>" + phoneBook));
            Client dte = new Client(port);
            dte.Send("ATE0\r");
            dte.Expect("OK\r\n");
            return dte;
        }

        /// <summary>
        /// A pool with one ip232 modem on the given port; extra goes inside the Modem element.
        /// </summary>
        public static string Pool(int modemPort, int linePort = 0, string extra = "", string template = "")
        {
            return "<Settings><ModemPool><Line port=\"" + linePort + "\"/><TemplateModem>" + template
                + "</TemplateModem><Modem type=\"ip232\" device=\"" + modemPort + "\">" + extra
                + "</Modem></ModemPool></Settings>";
        }
    }

    /// <summary>
    /// A pty pair made by socat as a serial cable: the modem end for the program, the DTE end for
    /// the test, and the modem end's lines in the nullmodem stand-in's state files.
    /// </summary>
    public class Pty : IDisposable
    {
        private readonly Process _socat;
        private readonly string _state;
        public readonly string ModemEnd, DteEnd;

        public Pty()
        {
            string dir = Directory.CreateTempSubdirectory("pty").FullName;
            ModemEnd = Path.Combine(dir, "modem");
            DteEnd = Path.Combine(dir, "dte");
            _socat = Process.Start("socat", "pty,raw,echo=0,link=" + ModemEnd + " pty,raw,echo=0,link=" + DteEnd);
            for (int i = 0; i < 100 && !(File.Exists(ModemEnd) && File.Exists(DteEnd)); i++) Thread.Sleep(50);
            string pts = new FileInfo(ModemEnd).ResolveLinkTarget(true).FullName;
            _state = Path.Combine(Environment.GetEnvironmentVariable("NULLMODEM_DIR"), "pts" + Path.GetFileName(pts));
            File.Delete(_state + ".out");
            Inputs = "";
        }

        /// <summary>
        /// The input lines the modem end reads (DSR CD RI CTS).
        /// </summary>
        public string Inputs
        {
            set
            {
                File.WriteAllText(_state + ".tmp", value);
                File.Move(_state + ".tmp", _state + ".in", true);
            }
        }

        /// <summary>
        /// The output lines the program set on the modem end (DTR RTS).
        /// </summary>
        public string Outputs => File.Exists(_state + ".out") ? File.ReadAllText(_state + ".out").Trim() : "";

        public Client Dte()
        {
            return new Client(new FileStream(DteEnd, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1));
        }

        /// <summary>
        /// Waits until the output lines are as expected.
        /// </summary>
        public void ExpectOutputs(string lines)
        {
            for (int i = 0; i < 100 && Outputs != lines; i++) Thread.Sleep(50);
            Assert.Equal(lines, Outputs);
        }

        public void Dispose()
        {
            _socat.Kill();
        }
    }

    /// <summary>
    /// A local TCP server for the modem to dial; each accepted connection is a Client.
    /// </summary>
    public class Server : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public Server()
        {
            _listener.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public Client Accept()
        {
            Assert.True(_listener.Server.Poll(6000000, SelectMode.SelectRead), "no connection came");
            return new Client(_listener.AcceptTcpClient());
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    /// <summary>
    /// A TCP connection that collects what it receives, as Latin-1 text.
    /// </summary>
    public class Client : IDisposable
    {
        private readonly Stream _stream;
        private readonly StringBuilder _got = new StringBuilder();
        private bool _closed;

        public Client(int port) : this(Connect(port))
        {
        }

        public Client(TcpClient client) : this(client.GetStream())
        {
        }

        public Client(Stream stream)
        {
            _stream = stream;
            new Thread(Read) { IsBackground = true }.Start();
        }

        public static TcpClient Connect(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void Read()
        {
            byte[] buf = new byte[1024];
            int n;
            try
            {
                while ((n = _stream.Read(buf, 0, buf.Length)) > 0)
                {
                    lock (_got) _got.Append(Encoding.Latin1.GetString(buf, 0, n));
                }
            }
            catch (Exception)
            {
            }
            lock (_got) _closed = true;
        }

        public void Send(string text)
        {
            _stream.Write(Encoding.Latin1.GetBytes(text));
            _stream.Flush();
        }

        /// <summary>
        /// Waits for the text and returns what came before it; what follows it stays.
        /// </summary>
        public string Expect(string text, int ms = 6000)
        {
            for (int waited = 0; ; waited += 20)
            {
                lock (_got)
                {
                    string s = _got.ToString();
                    int i = s.IndexOf(text, StringComparison.Ordinal);
                    if (i >= 0)
                    {
                        _got.Remove(0, i + text.Length);
                        return s.Substring(0, i);
                    }
                    Assert.True(waited < ms, "expected " + Escape(text) + ", got " + Escape(s));
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits the given time and returns all that came.
        /// </summary>
        public string Drain(int ms = 300)
        {
            Thread.Sleep(ms);
            lock (_got)
            {
                string s = _got.ToString();
                _got.Clear();
                return s;
            }
        }

        public void WaitClosed()
        {
            for (int i = 0; i < 300 && !_closed; i++) Thread.Sleep(20);
            Assert.True(_closed, "connection still open");
        }

        public void Dispose()
        {
            _stream.Close();
        }

        private static string Escape(string s)
        {
            return s.Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
