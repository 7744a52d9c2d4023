using System.Text;

namespace TcpSerSharp
{
    /// <summary>
    /// Converts between strings and bytes one byte per character.
    /// </summary>
    public static class StringHelperClass
    {
        public static byte[] GetBytes(string s)
        {
            return Encoding.Latin1.GetBytes(s);
        }

        public static string NewString(byte[] bytes, int start, int len)
        {
            return Encoding.Latin1.GetString(bytes, start, len);
        }
    }
}
