/*
 * Splits the text after ATD into leading T or P modifiers, in any case and any count, and the
 * trimmed rest as the target. Parse must run before Modifier and Data are filled.
 */
using System.Text;

namespace TcpSerSharp.hayes.cmd
{
    /// <summary>
    /// The argument of ATD: leading T or P modifiers, then the number or host to dial.
    /// </summary>
    public class DialCommand
    {
        private string _modifier = "";
        private string _data = "";

        public DialCommand()
        {
        }

        public virtual void Parse(byte[] data, int start, int len)
        {
            string s = Encoding.Latin1.GetString(data, start, len);
            int i = 0;

            // The scan stops at the first other character, so " T123" keeps modifier "" and data
            // "T123", while "tP 99" gives "tP" and "99".
            while (i < s.Length && "TtPp".IndexOf(s[i]) >= 0)
            {
                i++;
            }

            _modifier = s.Substring(0, i);
            _data = s.Substring(i).Trim();

            // Modifiers alone or blanks leave nothing to dial and throw.
            if (_data.Length == 0)
            {
                throw new CommandException("Nothing to dial");
            }
        }

        public virtual string Modifier
        {
            get
            {
                return _modifier;
            }
        }

        public virtual string Data
        {
            get
            {
                return _data;
            }
        }
    }
}
