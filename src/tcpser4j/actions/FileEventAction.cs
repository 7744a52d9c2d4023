/*
 * An event action that copies the whole file named by its content to the port stream it was given.
 * The file is reopened on each iteration, so each repeat sends it from the start. A missing file
 * throws here, and AbstractEventAction.Run logs the exception.
 */
using System.IO;
using TcpSerSharp.hayes;
using TcpSerSharp.util;

namespace TcpSerSharp.tcpser4j.actions
{
    /// <summary>
    /// Sends the file named by content.
    /// </summary>
    public class FileEventAction : AbstractEventAction
    {
        public FileEventAction(int direction, int action, string content, int iterations, bool async)
            : base(direction, action, content, iterations, async)
        {
        }

        protected override void ExecuteAction(ModemEvent ev, Stream os)
        {
            using (FileStream file = new FileStream(this.Content, FileMode.Open, FileAccess.Read))
            {
                Utility.CopyData(file, os);
            }
        }
    }
}
