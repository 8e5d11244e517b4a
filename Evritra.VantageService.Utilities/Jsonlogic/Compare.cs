/*
 * Orders two jsonlogic operand values, returning negative, zero or positive like CompareTo. Values
 * that IsNumeric reports as numeric, and booleans, compare as doubles. A pair of strings compares
 * as versions when both parse, then as a case-insensitive wildcard match counted as equal, then by
 * invariant case-insensitive order. Any other pairing throws CompareException.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
   internal static class Compare
    {
       internal static int CompareTo(object value,object other)
        {
            if(value == null &&other == null)
            {
                return 0;
            }

            //determine if its a numeric type 
            if(value.IsNumeric() ||(value is bool) )
            {
                // Booleans convert to 1 or 0, so true against 5 compares 1.0 with 5.0 and returns
                // -1.
                if(other.IsNumeric() || (other is bool))
                {
                    //do numeric comparison 
                    return Convert.ToDouble(value).CompareTo(Convert.ToDouble(other));
                }
            }

            if(value is string strA)
            {
                if(other is string strB)
                {
                    // Both strings must parse, so "1.10" against "1.9" compares minor 10 with 9
                    // and is positive, unlike text order.
                    if(Version.TryParse(strA,out Version verA) && Version.TryParse(strB, out Version verB))
                    {
                        return verA.CompareTo(verB);
                    } else if (WildCardMatches(strA,strB ))
                    {
                        // "abc" against "a*" returns 0 here.
                        return 0;
                    }
                    else
                    {
                        return string.Compare(strA, strB, System.StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }

            throw new CompareException("Not able to perfrom compare on the objects");
        }

       /// <summary>
       /// Escaping makes every character literal, and turning \* into .* lets each '*' match any
       /// run, so "ab*" becomes ^ab.*$ and matches "ABC". When both strings contain '*', the second
       /// string's pattern is used.
       /// </summary>
       private static bool WildCardMatches(string first , string second)
        {
            string regex = null;
            string strToMatch = null;
            if(first.Contains("*")) {
               regex = "^" + Regex.Escape(first).Replace(@"\*", ".*") + "$";
                strToMatch = second;
            }
            if (second.Contains("*"))
            {
                regex = "^" + Regex.Escape(second).Replace(@"\*", ".*") + "$";
                strToMatch = first;
            }

            // Neither string holds '*', so no wildcard comparison applies.
            if (regex == null || strToMatch == null)
            {
                return false;
            }

            return Regex.IsMatch(strToMatch, regex, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

    }

    [Serializable]
    internal class CompareException : Exception
    {
        public CompareException(string message) : base(message)
        {
        }
    }
}
