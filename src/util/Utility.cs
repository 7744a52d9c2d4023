/*
 * Static helpers for big-endian packing of an int, hex dump formatting, space padding and stream
 * copying, plus a Main that prints a sample dump.
 */
using System;
using System.Text;
using TcpSerSharp.hayes.cmd;

namespace TcpSerSharp.util
{
    public class Utility
    {
        /// <summary>
        /// Packs i most significant byte first; for example, 258 becomes {0, 0, 1, 2}. Negative
        /// values keep their sign bits, since &gt;&gt;= is an arithmetic shift.
        /// </summary>
        public static byte[] ToBytes(int i)
        {
            byte[] bytes = new byte[4];

            bytes[3] = (byte)(i & 0xFF);
            i >>= 8;
            bytes[2] = (byte)(i & 0xFF);
            i >>= 8;
            bytes[1] = (byte)(i & 0xFF);
            i >>= 8;
            bytes[0] = (byte)i;

            return (bytes);
        }

        static string _hexTable = "0123456789ABCDEF";

        /// <summary>
        /// Formats len bytes from start as lines of 16. Each line has a four-hex-digit offset
        /// counted from start (only its low 16 bits), the bytes in hex with an extra gap after the
        /// eighth, and an ASCII column where bytes outside 32 to 126 show as '.'.
        /// </summary>
        public static string dumpHex(byte[] b, int start, int len)
        {
            StringBuilder buf = new StringBuilder();
            char[] ascii = new char[16];

            int pos = start;
            int offset = 0;

            int mod;

            while (offset < len)
            {
                mod = offset & 0xF;

                if (mod == 0)
                {
                    buf.Append(_hexTable[(offset >> 12) & 0xF]);
                    buf.Append(_hexTable[(offset >> 8) & 0xF]);
                    buf.Append(_hexTable[(offset >> 4) & 0xF]);
                    buf.Append(_hexTable[offset & 0xF]);
                    buf.Append("|");
                }
                else if (mod == 8)
                {
                    buf.Append(" ");
                }

                buf.Append(" ");
                buf.Append(_hexTable[(b[pos] >> 4) & 0xF]);
                buf.Append(_hexTable[(b[pos]) & 0xF]);

                if (b[pos] > 31 && b[pos] < 127)
                {
                    ascii[mod] = (char)(b[pos]);
                }
                else
                {
                    ascii[mod] = '.';
                }

                if (mod == 15)
                {
                    buf.Append(" |");
                    buf.Append(ascii);
                    buf.Append("|\n");
                }

                offset++;
                pos++;
            }

            // A short last line is padded with three spaces per missing byte so its ASCII column
            // lines up; for example, 22 bytes give one full line and a second line holding 6 bytes
            // and 10 blanks.
            if ((offset & 0xF) != 0)
            {
                int y = offset & 0xF;

                for (; y < 16; y++)
                {
                    if (y == 8)
                    {
                        buf.Append(" ");
                    }

                    ascii[y] = ' ';
                    buf.Append("   ");
                }
                buf.Append(" |");
                buf.Append(ascii);
                buf.Append("|\n");
            }

            return (buf.ToString());
        }

        public static string dumpHex(byte[] b)
        {
            return (dumpHex(b, 0, b.Length));
        }

        public static void Main(string[] args)
        {
            System.Console.Write(dumpHex(Encoding.Latin1.GetBytes("Hi there, this is Sam\n")));
            System.Console.WriteLine("HI");
        }

        public static string PadString(string prefix, int len)
        {
            StringBuilder str = new StringBuilder(16);

            str.Append(prefix);

            // A prefix already at or over len is returned unchanged.
            for (int i = prefix.Length; i < len; i++)
            {
                str.Append(" ");
            }

            return (str.ToString());
        }

        public static void CopyData(System.IO.Stream @is, System.IO.Stream os)
        {
            byte[] buf = new byte[1024];
            int pos;

            // Copies until Read returns 0, and neither stream is closed.
            while ((pos = @is.Read(buf, 0, 1024)) > 0)
            {
                os.Write(buf, 0, pos);
            }
        }
    }
}
