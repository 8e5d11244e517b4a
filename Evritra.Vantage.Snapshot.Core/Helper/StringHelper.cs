using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Text;

namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// StringHelper provides the following string helper methods.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Compares two strings and returns whether they are the same.
        /// The case is ignored and this method considers two nulls strings to be the same.
        /// </summary>
        /// <param name="a">The first string.</param>
        /// <param name="b">The second string.</param>
        /// <returns>True if the strings are the same, otherwise false.</returns>
        public static bool Equals(string a, string b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            else if (a == null)
            {
                return false;
            }

            // Culture-aware comparison with the invariant culture, ignoring case. A non-null a and
            // a null b give false.
            return a.Equals(b, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Converts the specified string to uppercase.
        /// </summary>
        /// <param name="a">The string to convert.</param>
        /// <returns>A new string to uppercase.</returns>
        public static string ToUpper(string a)
        {
            if (a == null)
            {
                return null;
            }

            // Invariant casing, so the current culture (for example, Turkish 'i') does not change
            // the result.
            return a.ToUpperInvariant();
        }

        /// <summary>
        /// Converts the specified string to lowercase.
        /// </summary>
        /// <param name="a">The string to convert.</param>
        /// <returns>A new string to lowercase.</returns>
        public static string ToLower(string a)
        {
            if (a == null)
            {
                return null;
            }

            return a.ToLowerInvariant();
        }

        /// <summary>
        /// Determines if a string starts with a specified match
        /// </summary>
        /// <param name="source">The string to be compared.</param>
        /// <param name="value">The string to try to match with the beginning of the source.</param>
        /// <returns>true if the beginning of source string matches exactly the value, otherwise false.</returns>
        public static bool StartsWith(string source, string value)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Culture-aware with the invariant culture, not ordinal.
            return source.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Format a value received in bytes string to the correct unit or B, KB, MB, GB, TB, PB, EB, ZB if the value is positive. Otherwise throw an exception.
        /// </summary>
        /// <param name="valueInBytes">An unsigned long value received as a string.</param>
        /// <returns>A string formated to the correct unit.</returns>
        public static string FormatBytesToAppropriateUnit(string valueInBytes)
        {
            // decimal.Parse uses the current culture and throws on null or malformed text.
            return FormatBytesToAppropriateUnit(decimal.Parse(valueInBytes));
        }

        /// <summary>
        /// Format a value received in bytes to the correct unit or B, KB, MB, GB, TB, PB, EB, ZB if the value is positive. Otherwise throw an exception.
        /// </summary>
        /// <param name="value">An unsigned long value.</param>
        /// <returns>A string formated to the correct unit.</returns>
        public static string FormatBytesToAppropriateUnit(decimal value)
        {
            if(value < 0)
            {
                throw new ArgumentException("FormatBytesToAppropriateUnit cannot receive a negative value");
            }

            var units = new[] { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB" };
            int i = 0;
            // Switches units at 1000 but divides by 1024. For example, 1000 gives "0.98 KB" and
            // 1234567 gives "1.18 MB".
            while (value >= 1000)
            {
                value /= 1024;
                i++;
                // Stops at ZB, so larger values stay in ZB with a large number.
                if(i == units.Length - 1)
                {
                    break;
                }
            }
            
            // N2 uses the current culture's separators.
            return $"{value:N2} {units[i]}";
        }

        /// <summary>
        /// Extract the text value from an object.
        /// </summary>
        /// <param name="value">The object with the value.</param>
        /// <returns>Returns the text value or empty string.</returns>
        public static string GetValue(object value)
        {
            if (value != null)
            {
                // Anything non-null goes through ToString, so numbers and other objects give their
                // text.
                return GetStringUTF(value.ToString());
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Coverts a string to UTF8.
        /// </summary>
        /// <param name="msg">The string to convert.</param>
        /// <returns>The converted string.</returns>
        public static string GetStringUTF(string msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }

            Encoding utf8 = Encoding.UTF8;
            byte[] encodedBytes = utf8.GetBytes(msg);

            // The round trip returns the same text, except that unpaired surrogates become U+FFFD.
            return utf8.GetString(encodedBytes);
        }

        /// <summary>
        /// Convert a string, formated as YYMMDDHHMMSS, to DateTime value.
        /// </summary>
        /// <param name="dateString">date in string.</param>
        /// <returns>The converted date.</returns>
        public static DateTime? StringToDateTime(string dateString)
        {
            DateTime? converted = null;

            try
            {
                // 15-04-20-10-56-09
                // 15 - Year
                // 04 - Month
                // 20 - Day
                // 10 - Hour
                // 56 - Minute
                // 09 - Second

                int yearElement = Convert.ToInt16(dateString.Substring(0, 2));
                int monthElement = Convert.ToInt16(dateString.Substring(2, 2));
                int dayElement = Convert.ToInt16(dateString.Substring(4, 2));
                int hourElement = Convert.ToInt16(dateString.Substring(6, 2));
                int minuteElement = Convert.ToInt16(dateString.Substring(8, 2));
                int secondElement = Convert.ToInt16(dateString.Substring(10, 2));

                // Years are 2000 plus the two digits, so "150420105609" is 2015-04-20 10:56:09.
                // Only the first 12 characters are read. Short input or a field out of range
                // throws ArgumentException, which is caught below and gives null.
                converted = new DateTime(yearElement + 2000, monthElement, dayElement, hourElement, minuteElement, secondElement);
            }
            catch(ArgumentException ex)
            {
                Logger.Error($"Exception: {ex.Message}");
            }
            catch (FormatException ex2)
            {
                Logger.Error($"Exception: {ex2.Message}");
            }
            catch (NullReferenceException ex3)
            {
                Logger.Error($"Exception: {ex3.Message}");
            }

            return converted;
        }

        /// <summary>
        /// Returns a byte array from an hexadecimal string
        /// </summary>
        /// <param name="hex">The hexadecimal string to convert</param>
        /// <returns>The byte array converted from hexadecimal string</returns>
        public static byte[] FromHex(string hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException(nameof(hex));
            }

            const int DIGITS_PER_BYTE = 2;

            // Odd lengths round up, and the last byte comes from one digit: "ABC" gives {0xAB,
            // 0x0C}. A non-hex digit throws FormatException.
            var numberChars = (int)Math.Ceiling((decimal)hex.Length / DIGITS_PER_BYTE);
            var result = new byte[numberChars];

            for (var i = 0; i < numberChars; i++)
            {
                var len = Math.Min(DIGITS_PER_BYTE, hex.Length - i * DIGITS_PER_BYTE);
                result[i] = Convert.ToByte(hex.Substring(i * DIGITS_PER_BYTE, len), 16);
            }

            return result;
        }

        /// <summary>
        /// Null input gives null; a failure inside gives an empty string.
        /// </summary>
        public static string FromUshortArray(ushort[] array)
        {
            if (array == null)
            {
                return null;
            }

            string result = string.Empty;
            try
            {
                // Each ushort is one UTF-16 code unit. BlockCopy keeps machine byte order, which
                // is little-endian on Windows and matches Encoding.Unicode.
                var bytes = new byte[array.Length * sizeof(ushort)];
                Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
                result = System.Text.Encoding.Unicode.GetString(bytes);

                // Cuts at the first NUL, which ends text in zero-padded buffers: {'A','B',0,'x'}
                // gives "AB".
                if (result.Contains("\0"))
                {
                    result = result.Substring(0, result.IndexOf("\0"));
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns null when source is null or empty or initValue is not found. The result starts
        /// with initValue but excludes endValue.
        /// </summary>
        public static string Substring(string source, string initValue, string endValue)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }
            
            // Culture-sensitive search in the current culture; a null initValue throws.
            var initIndex = source.IndexOf(initValue);

            if (initIndex < 0)
            {
                return null;
            }

            // The end marker is searched only after initValue, so overlapping markers are not
            // matched.
            var endIndex = source.IndexOf(endValue, initIndex + initValue.Length);

            string result;

            if (endIndex < 0)
            {
                // With no end marker, everything from initValue to the end is returned: "a[bc"
                // with "[" and "]" gives "[bc".
                result = source.Substring(initIndex);
            }
            else
            {
                // For example, "a[b]c" with "[" and "]" gives "[b".
                result = source.Substring(initIndex, endIndex - initIndex); 
            }

            return result;
        }
    }
}
