using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    /// <summary>The value rules of JsonLogic that the operators use.</summary>
    public static class JsonLogicExtensions
    {
        /// <summary>null, false, 0, "" and an empty collection are false; everything else is true.</summary>
        public static bool IsTruthy(this object value)
        {
            // Case order matters. A string is tested before IEnumerable, and an empty JArray or
            // JObject falls into the IEnumerable case and is false. The text "0" is true.
            switch (value)
            {
                case null:
                    return false;
                case bool flag:
                    return flag;
                case string text:
                    return text.Length > 0;
                case IEnumerable items:
                    return items.Cast<object>().Any();
                default:
                    // Numbers are false only at zero, so 0.0 and 0m are false. Any non-numeric
                    // object is true.
                    return !value.IsNumeric() || Convert.ToDouble(value) != 0;
            }
        }

        public static bool IsNumeric(this object value)
        {
            // Only built-in numeric types count. The text "5" is not numeric, so comparing "5"
            // with 5 throws CompareException.
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                   || value is long || value is ulong || value is float || value is double || value is decimal;
        }

        /// <summary>
        /// null gives nothing, a string or other single value gives itself, a dictionary its keys (tag names),
        /// a JSON array its values, any other collection its items.
        /// </summary>
        public static IEnumerable<object> MakeEnumerable(this object value)
        {
            // string, IDictionary and JArray must come before IEnumerable. Otherwise a string
            // would yield its characters, a dictionary DictionaryEntry pairs, and a JArray wrapped
            // JValues.
            switch (value)
            {
                case null:
                    return Enumerable.Empty<object>();
                case string _:
                    return new[] { value };
                case IDictionary dictionary:
                    return dictionary.Keys.Cast<object>();
                case JArray array:
                    // Unwrapping lets items compare against plain values.
                    return array.Select(Unwrap);
                case IEnumerable items:
                    return items.Cast<object>();
                default:
                    return new[] { value };
            }
        }

        /// <summary>
        /// The value at a '.'-separated path through dictionaries, JSON objects and public properties or fields
        /// (names ignore case); null when any part is missing. At a dictionary the rest of the path is first tried
        /// as one key, as tag names hold dots.
        /// </summary>
        public static object GetValueByName(this object data, string path)
        {
            var current = data;
            var rest = path;
            // An empty path returns the data itself. A missing part sets current to null, which
            // ends the loop.
            while (current != null && rest.Length > 0)
            {
                // For "a.b.c" at a dictionary holding the key "a.b.c", that value is returned
                // before any split. Each deeper level retries its own remainder the same way.
                if (current is IDictionary whole && whole.Contains(rest))
                    return Unwrap(whole[rest]);

                var dot = rest.IndexOf('.');
                var name = dot < 0 ? rest : rest.Substring(0, dot);
                rest = dot < 0 ? string.Empty : rest.Substring(dot + 1);
                current = Member(current, name);
            }

            return Unwrap(current);
        }

        public static int CompareTo(this object value, object other)
        {
            return Compare.CompareTo(value, other);
        }

        private static object Member(object owner, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            switch (owner)
            {
                case IDictionary dictionary:
                    // Dictionary keys match by the dictionary's own comparer, not the
                    // case-ignoring rule used for JSON objects and members.
                    return dictionary.Contains(name) ? dictionary[name] : null;
                case JObject json:
                    return json.GetValue(name, StringComparison.OrdinalIgnoreCase);
                default:
                    var type = owner.GetType();
                    // A property wins over a field of the same name.
                    var property = type.GetProperty(name, flags);
                    if (property != null)
                        return property.GetValue(owner);
                    return type.GetField(name, flags)?.GetValue(owner);
            }
        }

        /// <summary>
        /// A JSON null unwraps to null, so it reads as missing.
        /// </summary>
        private static object Unwrap(object value) => value is JValue json ? json.Value : value;
    }
}
