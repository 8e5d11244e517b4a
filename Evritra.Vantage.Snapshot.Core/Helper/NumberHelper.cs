namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// NumberHelper. This class provides helper functionality for numbers
    /// </summary>
    public static class NumberHelper
    {
        /// <summary>
        /// Tries to convert an object to an integer.
        /// </summary>
        /// <param name="value">The value to parse.</param>
        /// <returns>Returns the integer value or 0 if it fails.</returns>
        public static int GetInt(object value)
        {
            // Any input that does not parse gives 0, including values outside int range such as
            // "3000000000". A returned 0 cannot be told apart from a parsed "0".
            if (int.TryParse(StringHelper.GetValue(value), out int i))
            {
                return i;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Tries to convert an object to a long.
        /// </summary>
        /// <param name="value">The value to parse.</param>
        /// <returns>Returns the long value or 0 if it fails.</returns>
        public static long GetLong(object value)
        {
            if (long.TryParse(StringHelper.GetValue(value), out long i))
            {
                return i;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Tries to convert an object to a decimal.
        /// </summary>
        /// <param name="value">The value to parse.</param>
        /// <returns>Returns the decimal value or decimal.zero if it fails.</returns>
        public static decimal GetDecimal(object value)
        {
            // Parsing follows the current culture, so "1,5" may read as 1.5 or fail depending on
            // locale. A failure gives decimal.Zero.
            if (decimal.TryParse(StringHelper.GetValue(value), out decimal i))
            {
                return i;
            }
            else
            {
                return decimal.Zero;
            }
        }
    }
}
