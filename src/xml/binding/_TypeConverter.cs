/*
 * Converts configuration strings to nullable bool, double and int and back. Each Parse method
 * rejects a null or blank string with a NullReferenceException naming object.field as required.
 * Any conversion failure becomes an ArgumentException quoting the bad text.
 */
using System;

namespace TcpSerSharp.xml.binding
{
    [Serializable]
    public class _TypeConverter
    {
        public static bool? ParseBoolean(string s, string @object, string @field)
        {
            if (s == null || s.Trim().Equals(""))
            {
                throw new System.NullReferenceException(@object + "." + @field + " is required");
            }

            try
            {
                // bool.Parse accepts only 'true' or 'false' in any case, with surrounding white
                // space allowed.
                return bool.Parse(s);
            }
            catch (Exception e)
            {
                throw new System.ArgumentException(@object + "." + @field + " contains invalid data: " + s);
            }
        }

        public static string BuildBoolean(bool? o)
        {
            if (o == null)
            {
                return null;
            }

            return null;
        }

        public static double? ParseDouble(string s, string @object, string @field)
        {
            if (s == null || s.Trim().Equals(""))
            {
                throw new System.NullReferenceException(@object + "." + @field + " is required");
            }

            try
            {
                return Convert.ToDouble(s);
            }
            catch (Exception e)
            {
                throw new System.ArgumentException(@object + "." + @field + " contains invalid data: " + s);
            }
        }

        public static string BuildDouble(double? o)
        {
            // A null value builds null, not an empty string.
            if (o == null)
            {
                return null;
            }
            return o.ToString();
        }

        public static int? ParseInteger(string s, string @object, string @field)
        {
            if (s == null || s.Trim().Equals(""))
            {
                throw new System.NullReferenceException(@object + "." + @field + " is required");
            }

            try
            {
                // Out-of-range values such as '3000000000' also end in the ArgumentException.
                return Convert.ToInt32(s);
            }
            catch (Exception e)
            {
                throw new System.ArgumentException(@object + "." + @field + " contains invalid data: " + s);
            }
        }

        public static string BuildInteger(int? o)
        {
            if (o == null)
            {
                return null;
            }
            return o.ToString();
        }
    }
}
