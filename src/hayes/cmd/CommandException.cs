/*
 * Thrown when a command argument cannot be parsed; ModemCore turns it into ERROR.
 */
namespace TcpSerSharp.hayes.cmd
{
    public class CommandException : GenericException
    {
        public CommandException(string error) : base(error)
        {
        }
    }
}
