/*
 * Base for failures of a modem port; ModemCore.Dial answers any of them with NO ANSWER.
 */
using System;

namespace TcpSerSharp.hayes
{
    public class PortException : GenericException
    {
        public PortException(string error, Exception t) : base(error, t)
        {
        }
    }
}
