/*
 * Each call starts a new process for Content, and AbstractEventAction calls it once per iteration,
 * logging any exception the start or the copy throws.
 */
using System.Diagnostics;
using System.IO;
using TcpSerSharp.hayes;
using TcpSerSharp.util;

namespace TcpSerSharp.tcpser4j.actions
{
    /// <summary>
    /// Runs the command line in content (the program, then its arguments after the first blank)
    /// and sends its standard output.
    /// </summary>
    public class ExecEventAction : AbstractEventAction
    {
        public ExecEventAction(int direction, int action, string content, int iterations, bool async)
            : base(direction, action, content, iterations, async)
        {
        }

        protected override void ExecuteAction(ModemEvent ev, Stream os)
        {
            // Trimming first keeps a leading blank from giving an empty program name. For example,
            // "echo hi there" gives program "echo" and arguments "hi there".
            string cmd = this.Content.Trim();
            int blank = cmd.IndexOf(' ');
            ProcessStartInfo info = new ProcessStartInfo();

            info.FileName = (blank < 0) ? cmd : cmd.Substring(0, blank);
            info.Arguments = (blank < 0) ? "" : cmd.Substring(blank + 1);
            // Standard output can only be redirected when the shell is not used.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;

            using (Process process = Process.Start(info))
            {
                // The output is read before WaitForExit so that a child filling its pipe cannot
                // block both sides.
                Utility.CopyData(process.StandardOutput.BaseStream, os);
                process.WaitForExit();
            }
        }
    }
}
