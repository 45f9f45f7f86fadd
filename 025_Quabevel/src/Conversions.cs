using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net;
using System.Globalization;
using System.Text;

namespace Quabevel
{
    /// <summary>
    /// String Conversion functions
    /// </summary>
    internal class Conversions
    {
        /// <summary>
        /// Convert string to bytes
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Byte[] ToBytes(string s)
        {
            System.Text.ASCIIEncoding e = new System.Text.ASCIIEncoding();
            return e.GetBytes(s);
        }

        /// <summary>
        /// Convert byte array to string, stops at first null
        /// </summary>
        /// <param name="b"></param>
        public static string ToString(byte[] b, int startIndex, int length)
        {
            System.Text.ASCIIEncoding e = new System.Text.ASCIIEncoding();
            int i;
            for (i = 0; i < length; i++)
            {
                // Only bytes inside the window are checked, so a missing null yields the whole
                // window; startIndex + length past the array end throws.
                if (b[startIndex + i] == 0) break;
            }
            // i is the count of bytes before the first zero, e.g. "AB\0C" gives "AB".
            return e.GetString(b, startIndex, i);
        }
        /// <summary>
        /// Convert byte array to string, stops at first null
        /// </summary>
        /// <param name="b"></param>
        public static string ToString(byte[] b)
        {
            return ToString(b, 0, b.Length);
        }
        /// <summary>
        /// Convert "0x1234EEFF" to an integer. Can also handle a string without leading "0x"
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int ToInt(string s)
        {
            s = s.Trim();
            int rtn;
            if (s.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    // HexNumber takes no sign, so "0xFFFFFFFF" gives -1 and "0x100000000"
                    // overflows; a parse error is rethrown with its message.
                    rtn = Int32.Parse(s.Substring(2), NumberStyles.HexNumber);
                }
                catch (Exception e)
                {
                    throw (new Exception("Not a valid hex string: " + e.Message));
                }
            }
            else
            {
                // Without the prefix the text is parsed as decimal in the current culture, and
                // errors pass through unwrapped.
                rtn = Int32.Parse(s);
            }
            return rtn;
        }
        /// <summary>
        /// Convert "0x1234EEFF" to an integer.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int Explicit0xToInt(string s)
        {
            // Unlike ToInt, this check is case-sensitive and does not trim, so " 0x10" and "0X10"
            // are rejected.
            if (!s.StartsWith("0x"))
            {
                throw (new Exception("String does not begin with 0x"));
            }
            return Conversions.ToInt(s);
        }
        /// <summary>
        /// Convert string to an IP address.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static IPAddress ToIPAddress(string a)
        {
            IPAddress rtn;
            try
            {
                // Any parse failure, including null input, is turned into a null result rather
                // than an exception.
                rtn = IPAddress.Parse(a);
            }
            catch
            {
                rtn = null;
            }
            return rtn;

        }
        /// <summary>
        /// Convert to unsigned short from little endian bytes.
        /// </summary>
        /// <param name="b0"></param>
        /// <param name="b1"></param>
        /// <returns></returns>
        public static UInt16 LittleEndianToInt(byte b0, byte b1)
        {
            // Low byte first: b0=0x34, b1=0x12 gives 0x1234.
            return (UInt16)((int)b0 + ((int)b1 << 8));
        }

        /// <summary>
        /// Convert the given value to little endian bytes
        /// </summary>
        /// <param name="v"></param>
        /// <param name="b0"></param>
        /// <param name="b1"></param>
        public static void ToLittleEndian(int v, out byte b0, out byte b1)
        {
            // Only the low 16 bits of v are kept; 0x12345 gives b0=0x45, b1=0x23.
            b0 = (byte)((int)(v & 0xff));
            b1 = (byte)((int)((v >> 8) & 0xff));
        }
        /// <summary>
        /// Convert little endian byte array to unsigned short.
        /// The short array must have at least half the size of the byte data.
        /// Conversion stops when either array is exhausted.
        /// </summary>
        /// <param name="raw16b"></param>
        /// <param name="raw16"></param>
        /// <returns></returns>
        public static UInt16[] LittleEndianToShort(byte[] raw16b, UInt16[] raw16)
        {
            int j;
            // A trailing odd byte is ignored, and the result holds only as many values as both
            // arrays allow.
            for (int i = j = 0; i + 1 < raw16b.Length && j < raw16.Length; i += 2)
            {
                raw16[j++] = (UInt16)((int)raw16b[i] + ((int)raw16b[i + 1] << 8));
            }
            return raw16;
        }
        public static UInt16[] LittleEndianToShort(byte[] raw16b)
        {
            return LittleEndianToShort(raw16b, new UInt16[raw16b.Length/2]);
        }
        public static unsafe byte[] ToLittleEndian(UInt16[] raw16, byte[] raw16b=null)
        {
            raw16b = raw16b ?? new byte[raw16.Length * 2];
            // Copies raw memory, so the byte order follows the host; it is little-endian only on
            // little-endian machines.
            int count = Math.Min(raw16b.Length, raw16.Length * 2);
            // Pinning stops the collector from moving the array while the raw pointer is in use.
            fixed (UInt16* p = raw16)
            {
                System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)p, raw16b, 0, count);
            }
            return raw16b;
        }
        public static byte[] ToLittleEndian(UInt16[] raw16)
        {
            return ToLittleEndian(raw16, new byte[raw16.Length * 2]);
        }
        /// <summary>
        /// Convert bytes to a string of hexadecimal numbers
        /// </summary>
        /// <param name="data"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string FormatBinary(byte[] data, string format)
        {
            string rtn = "";
            foreach (byte b in data)
            {
                // A trailing space follows each value; with "{0:X}" bytes print without padding,
                // so 0x0A shows as "A".
                rtn += string.Format(format+" ", b);
            }

            return rtn;
        }
        /// <summary>
        /// Convert bytes to a string of hexadecimal numbers with default format
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string FormatBinary(byte[] data)
        {
            return FormatBinary(data, "{0:X}");
        }


        public static T Parse<T>(string s)
        {
            try
            {
                // Any converter failure, including unsupported types, is reported as a
                // FormatException with the original as inner exception.
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(s);
            }
            catch (Exception e)
            {
                throw new System.FormatException(string.Format("String {0} incorrect numerical format.", s), e);
            }
        }
        public static bool TryParse<T>(string s, out T v)
        {
            try
            {
                v = Parse<T>(s);
                return true;
            }
            catch
            {
                // On failure the out value is reset so callers never see a partial result.
                v = default(T);
                return false;
            }

        }
        public static bool TryParse<T>(string s, out List<T> value)
        {
            // On failure the list keeps the items parsed before the bad field.
            value = new List<T>();
            try
            {
                // Fields are not trimmed, so whether " 2" parses is up to the type converter.
                foreach (string f in s.Split(",".ToCharArray()))
                {
                    value.Add(Parse<T>(f));
                }
                return true;
            }
            catch { return false; }
        }
    }
}
