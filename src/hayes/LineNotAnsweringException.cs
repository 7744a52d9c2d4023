using System;

namespace TcpSerSharp.hayes
{
    /// <summary>
    /// The dialed host did not take the call.
    /// </summary>
    public class LineNotAnsweringException : PortException
    {
        public LineNotAnsweringException(string error, Exception t) : base(error, t)
        {
        }
    }
}
