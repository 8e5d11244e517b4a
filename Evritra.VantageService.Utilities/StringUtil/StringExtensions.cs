/*
 * Adds a substring test with a chosen string comparison, true when IndexOf finds the value.
 */
using System;

namespace Evritra.VantageService.Utilities.StringUtil
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string value, StringComparison comparison)
        {
            return source.IndexOf(value, comparison) >= 0;
        }
    }
}
