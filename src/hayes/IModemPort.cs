using System.IO;
using TcpSerSharp.io;

namespace TcpSerSharp.hayes
{
    /// <summary>
    /// A port a modem talks through: the DTE side (IDcePort) or the line side (ILinePort).
    /// </summary>
    public interface IModemPort
    {
        int Handshake { set; }

        void Start();

        Stream InputStream { get; }

        CheckedOutputStream OutputStream { get; }

        Stream Stream { get; }
    }
}
