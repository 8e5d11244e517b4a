// The WMI stand-in's engine: finds namespaces, classes and instances in the stand-in file's "wmi"
// section, turns JSON values into the CLR values WMI returns, and evaluates WQL.
// The file format and the value rules are described at the top of Management.cs.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Evritra.Stubs;
using Newtonsoft.Json.Linq;
// A WHERE condition: a test of an object, which it reads as property values by name.
using Cond = System.Func<System.Func<string, object>, bool>;

namespace System.Management
{
    internal static class WmiStandIn
    {
        private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private const RegexOptions Wql = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex SelectQuery = new Regex(@"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+(?<where>.+?))?\s*$", Wql);
        /// <summary>
        /// Unlike WQL, an ASSOCIATORS OF query that carries a WHERE clause, such as ResultClass,
        /// does not match here and ends in "Invalid query".
        /// </summary>
        private static readonly Regex AssociatorsQuery = new Regex(@"^\s*ASSOCIATORS\s+OF\s*\{(?<class>\w+)\.(?<key>.+)\}\s*$", Wql);

        public static void CheckNamespace(string ns)
        {
            if (StubsFile.Section("wmi") is JObject wmi)
                FindNamespace(wmi, ns);
        }

        public static ManagementObjectCollection Query(string ns, string wql)
        {
            var found = new List<ManagementBaseObject>();
            if (StubsFile.Section("wmi") is JObject wmi)
                found.AddRange(Run(FindNamespace(wmi, ns), wql));
            return new ManagementObjectCollection(found);
        }

        /// <summary>"\\.\root\CIMV2", "root\cimv2" and null all name the section's "root\cimv2" (compared ignoring case).</summary>
        private static JObject FindNamespace(JObject wmi, string ns) =>
            wmi.GetValue(Regex.Replace(ns ?? @"root\cimv2", @"^\\\\[^\\]*\\", string.Empty), IgnoreCase) as JObject
            ?? throw new ManagementException("Invalid namespace");

        private static List<ManagementObject> Run(JObject ns, string wql)
        {
            var match = SelectQuery.Match(wql);
            if (match.Success)
                return Select(ns, match.Groups["class"].Value, match.Groups["props"].Value,
                              match.Groups["where"].Success ? match.Groups["where"].Value : null);
            // {Class.Key="value"}: what the "@associators" entries of that instance select.
            match = AssociatorsQuery.Match(wql);
            if (match.Success)
                return Select(ns, match.Groups["class"].Value, "*", match.Groups["key"].Value)
                    .SelectMany(source => ((JArray)source.Json["@associators"]).SelectMany(entry => Run(ns, "SELECT * FROM " + entry))).ToList();
            throw new ManagementException("Invalid query");
        }

        private static List<ManagementObject> Select(JObject ns, string className, string props, string where)
        {
            var cls = ns.Properties().FirstOrDefault(p => string.Equals(p.Name, className, IgnoreCase));
            if (!(cls?.Value is JArray instances))
                throw new ManagementException("Invalid class");
            var types = ns["@types"]?[cls.Name] as JObject;
            var schema = instances.OfType<JObject>().SelectMany(PropertyNames).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var selected = props == "*" ? null : props.Split(',').Select(p => p.Trim()).ToList();
            var condition = where == null ? null : new Parser(where).Condition();

            var result = new List<ManagementObject>();
            foreach (var instance in instances.OfType<JObject>())
            {
                var all = schema.Select(name => Property(instance, name, types)).ToList();
                if (condition == null || condition(name => all.FirstOrDefault(p => string.Equals(p.Name, name, IgnoreCase))?.Value))
                    result.Add(new ManagementObject(cls.Name, selected == null ? all
                        : all.Where(p => selected.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList(), instance));
            }
            return result;
        }

        private static IEnumerable<string> PropertyNames(JObject instance) =>
            instance.Properties().Select(p => p.Name).Where(n => !n.StartsWith("@") && !n.StartsWith("__"));

        private static PropertyData Property(JObject instance, string name, JObject types) =>
            new PropertyData(name, Convert(instance.GetValue(name, IgnoreCase), types?.GetValue(name, IgnoreCase)?.ToString()));

        private static object Convert(JToken token, string cim)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token is JArray list)
            {
                var items = list.Select(item => Convert(item, cim)).ToList();
                var array = Array.CreateInstance(cim != null ? CimTypes[cim] : items[0].GetType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }
            if (token is JObject embedded)
            {
                var className = embedded.GetValue("__CLASS", IgnoreCase)?.ToString();
                return new ManagementBaseObject(className, PropertyNames(embedded).Select(n => Property(embedded, n, null)).ToList(), embedded);
            }

            var value = ((JValue)token).Value;
            // With no "@types" entry a whole number comes back as int, or as long beyond int's
            // range, whereas WMI boxes each property in its own CIM type, such as UInt32 or
            // UInt64.
            if (cim == null)
                return value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : value;
            return CimTypes[cim] == typeof(char) ? ((string)value).FirstOrDefault() : System.Convert.ChangeType(value, CimTypes[cim], Invariant);
        }

        /// <summary>The CIM types that "@types" gives, as the CLR types WMI boxes them in.</summary>
        private static readonly Dictionary<string, Type> CimTypes = new Dictionary<string, Type>
        {
            ["uint16"] = typeof(ushort), ["uint32"] = typeof(uint), ["uint64"] = typeof(ulong), ["char16"] = typeof(char)
        };

        /// <summary>Reads a WHERE condition of WQL.</summary>
        private sealed class Parser
        {
            private static readonly Regex Token = new Regex(
                @"\s*(?:'(?<v>(?:\\.|[^'\\])*)'|""(?<v>(?:\\.|[^""\\])*)""|(?<v>\d+)|(?<i>[A-Za-z_]\w*)|(?<o><>|=)|(?<bad>\S))");
            private readonly List<(char kind, string text)> _tokens = new List<(char, string)>(); // kind: v(alue, unquoted), i(dentifier), o(perator)
            private int _next;

            public Parser(string text)
            {
                foreach (Match m in Token.Matches(text))
                {
                    if (m.Groups["bad"].Success)
                        throw Invalid();
                    _tokens.Add(m.Groups["v"].Success ? ('v', Regex.Replace(m.Groups["v"].Value, @"\\(.)", "$1"))
                        : (m.Groups["i"].Success ? 'i' : 'o', m.Value.Trim()));
                }
            }

            private static ManagementException Invalid() => new ManagementException("Invalid query");
            private bool Is(char kind, string text = null) =>
                _next < _tokens.Count && _tokens[_next].kind == kind && (text == null || string.Equals(_tokens[_next].text, text, IgnoreCase));
            private bool Word(string text, char kind = 'i') => Is(kind, text) && ++_next > 0;

            /// <summary>The whole text as a test of an object, given as its property values by name.</summary>
            public Cond Condition()
            {
                var condition = Or();
                if (_next != _tokens.Count)
                    throw Invalid();
                return condition;
            }

            private Cond Or() => Chain("OR", And, (a, b) => o => a(o) || b(o));

            private Cond And() => Chain("AND", Not, (a, b) => o => a(o) && b(o));

            private Cond Chain(string keyword, Func<Cond> operand, Func<Cond, Cond, Cond> join)
            {
                var left = operand();
                while (Word(keyword))
                    left = join(left, operand());
                return left;
            }

            private Cond Not()
            {
                if (!Word("NOT"))
                    return Comparison();
                var inner = Not();
                return o => !inner(o);
            }

            private Cond Comparison()
            {
                var left = Operand();
                if (Word("IS"))
                {
                    // Only IS NOT NULL is read here; IS NULL, which WQL accepts, throws "Invalid
                    // query".
                    if (!Word("NOT") || !Word("NULL"))
                        throw Invalid();
                    return o => left(o) != null;
                }
                if (Word("LIKE"))
                {
                    var pattern = Operand();
                    // Only % is a wildcard in this match; WQL LIKE also gives _, [ ] and ^ their
                    // meanings, and here they match only themselves.
                    return o => Like(left(o), pattern(o));
                }
                // Only = and <> compare here; WQL's <, >, <=, >= and != already fail when the text
                // is split into tokens.
                var equal = Word("=", 'o');
                if (!equal && !Word("<>", 'o'))
                    throw Invalid();
                var right = Operand();
                return o => Equal(left(o), right(o)) == equal;
            }

            /// <summary>A value, TRUE or FALSE (as their text), or a property of the object.</summary>
            private Func<Func<string, object>, object> Operand()
            {
                if (Is('v'))
                {
                    var value = _tokens[_next++].text;
                    return o => value;
                }
                var name = Is('i') ? _tokens[_next++].text : throw Invalid();
                var constant = name.Equals("TRUE", IgnoreCase) || name.Equals("FALSE", IgnoreCase);
                return o => constant ? name : o(name);
            }

            /// <summary>Values compare as text, ignoring case; NULL equals only NULL.</summary>
            private static bool Equal(object a, object b) =>
                a == null || b == null ? a == b : string.Equals(Text(a), Text(b), IgnoreCase);

            private static string Text(object v) => System.Convert.ToString(v, Invariant);

            /// <summary>WQL LIKE, with % for any text.</summary>
            private static bool Like(object value, object pattern) =>
                Regex.IsMatch(Text(value), "^" + Regex.Escape(Text(pattern)).Replace("%", ".*") + "$", RegexOptions.IgnoreCase);
        }
    }
}
