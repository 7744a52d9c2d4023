using System.Net.Sockets;

namespace TcpSerSharp.io
{
    /// <summary>
    /// A NetworkStream that owns its socket: closing the stream closes the socket.
    /// </summary>
    public class NetworkStreamHelper : NetworkStream
    {
        public NetworkStreamHelper(Socket socket) : base(socket, true)
        {
        }
    }
}
