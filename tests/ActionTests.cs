/*
 * Checks the modem's event actions set in config: file contents and program output sent to the DTE
 * or the caller, the order of events seen by an in-process action, asynchronous actions that do
 * not block, and a call that goes on when actions fail. Each test builds EventActionInfo elements
 * with Action and passes them to Harness.Modem inside the Modem element. Files written with
 * relative names land in the service's working folder, because Harness.Start changes into it.
 * RecordingAction keeps one static list for all tests, so a test that reads it clears it first
 * with Take.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TcpSerSharp.hayes;
using TcpSerSharp.tcpser4j.actions;
using Xunit;

namespace TcpSerSharp.Tests
{
    /// <summary>
    /// A type="java" action: records the events it runs on.
    /// </summary>
    public class RecordingAction : IEventAction
    {
        /// <summary>
        /// Shared by every instance. Execute and Take lock it because actions can run on threads
        /// other than the test's.
        /// </summary>
        public static readonly List<int> Seen = new List<int>();

        /// <summary>
        /// Only direction and action are kept; content, iterations and async are accepted and
        /// ignored.
        /// </summary>
        public RecordingAction(int direction, int action, string content, int iterations, bool async)
        {
            Direction = direction;
            Action = action;
        }

        public int Direction { get; }

        public int Action { get; }

        public void Execute(ModemEvent ev)
        {
            lock (Seen) Seen.Add(ev.EventType);
        }

        /// <summary>
        /// The events seen, once there are as many as expected or the wait ends; actions may still run after the modem's response.
        /// </summary>
        public static int[] Take(int count)
        {
            // Polls up to 100 times at 50 ms, about five seconds, then returns whatever has come
            // even if it is fewer than count. Take(0) returns at once and only clears the list.
            for (int i = 0; i < 100 && Seen.Count < count; i++) System.Threading.Thread.Sleep(50);
            lock (Seen)
            {
                int[] seen = Seen.ToArray();
                Seen.Clear();
                return seen;
            }
        }
    }

    public class ActionTests
    {
        /// <summary>
        /// Builds one EventActionInfo element; more is inserted as raw extra attributes, such as
        /// iterations or asynchronous.
        /// </summary>
        private static string Action(string type, string action, string direction, string content, string more = "")
        {
            return "<EventActionInfo type=\"" + type + "\" action=\"" + action + "\" direction=\"" + direction + "\" content=\"" + content + "\" " + more + "/>";
        }

        [Fact]
        public void FileActionsSendToTheDteAndTheCaller()
        {
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line, Action("file", "pre_connect", "local", "pre.txt") + Action("file", "connect", "local", "post.txt", "iterations=\"2\"") + Action("file", "answer", "remote", "hello.txt"));
            // Written after Harness.Modem, so the relative names resolve in the service's folder.
            File.WriteAllText("pre.txt", "[pre]");
            File.WriteAllText("post.txt", "[post]");
            File.WriteAllText("hello.txt", "hello caller");
            using Client caller = new Client(line);
            dte.Expect("RING", 9000);
            dte.Send("ATA\r");
            // Expect("RING") left the line ending after RING, so what comes before CONNECT is that
            // \r\n and then the pre_connect file, sent ahead of the result.
            Assert.Equal("\r\n[pre]", dte.Expect("\r\nCONNECT\r\n"));
            // iterations="2" sends the connect file twice.
            dte.Expect("[post][post]");
            caller.Expect("hello caller");
        }

        [Fact]
        public void ExecActionSendsTheProgramsOutput()
        {
            int line = Harness.FreePort();
            using Client dte = Harness.Modem(line, Action("exec", "ring", "local", "echo rang"));
            using Client caller = new Client(line);
            // The echo program's output, with its own newline, follows the RING result.
            dte.Expect("\r\nRING\r\nrang\n", 9000);
        }

        [Fact]
        public void JavaActionsSeeTheEventsInOrder()
        {
            string actions = "";
            foreach (string name in new[] { "off_hook", "on_hook", "dial", "ring", "pre_answer", "answer", "pre_connect", "connect", "no_answer", "hangup" })
            {
                // Every listed event gets a java action that names RecordingAction by its
                // assembly-qualified type name.
                actions += Action("java", name, "local", typeof(RecordingAction).AssemblyQualifiedName);
            }
            int line = Harness.FreePort();
            using Server server = new Server();
            using Client dte = Harness.Modem(line, actions);
            // Discards events left over from earlier tests.
            RecordingAction.Take(0);
            dte.Send("ATD127.0.0.1:" + server.Port + "\r");
            dte.Expect("CONNECT\r\n");
            server.Accept().Dispose();
            dte.Expect("NO CARRIER\r\n");
            dte.Send("ATD127.0.0.1:" + Harness.FreePort() + "\r");
            dte.Expect("NO ANSWER\r\n");
            // An answered dial that the host then closes, followed by a dial to a port nobody
            // listens on, yields these ten event codes in this order.
            Assert.Equal(new[] { 1, 3, 15, 6, 7, 11, 1, 3, 9, 11 }, RecordingAction.Take(10));
            using Client caller = new Client(line);
            dte.Expect("RING", 9000);
            dte.Send("ATA\r");
            dte.Expect("CONNECT\r\n");
            // A round trip through the call makes sure the connection is up before the events are
            // read.
            dte.Send("\r");
            caller.Expect("\r");
            // Answering the incoming call yields these six codes.
            Assert.Equal(new[] { 5, 1, 14, 2, 15, 6 }, RecordingAction.Take(6));
        }

        [Fact]
        public void AsynchronousActionDoesNotHoldUpTheModem()
        {
            using Server server = new Server();
            using Client dte = Harness.Modem(0, Action("exec", "pre_connect", "local", "sleep 3", "asynchronous=\"true\""));
            Stopwatch watch = Stopwatch.StartNew();
            dte.Send("ATD127.0.0.1:" + server.Port + "\r");
            dte.Expect("CONNECT\r\n");
            // Less than the three seconds the sleep program takes, so the connect did not wait for
            // it.
            Assert.True(watch.ElapsedMilliseconds < 2000);
        }

        [Fact]
        public void FailingActionsAreLoggedAndTheModemCarriesOn()
        {
            using Server server = new Server();
            using Client dte = Harness.Modem(0, Action("file", "connect", "local", "missing.txt") + Action("exec", "connect", "local", "no-such-program") + Action("java", "connect", "local", "No.Such.Type"));
            // A missing file, an unknown program and an unknown type all fire on connect; the test
            // checks only that data still reaches the host.
            dte.Send("ATD127.0.0.1:" + server.Port + "\r");
            dte.Expect("CONNECT\r\n");
            using Client host = server.Accept();
            dte.Send("data");
            host.Expect("data");
        }
    }
}
