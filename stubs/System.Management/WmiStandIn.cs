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
        private static readonly Regex AssociatorsQuery = new Regex(@"^\s*ASSOCIATORS\s+OF\s*\{(?<path>.+)\}\s*$", Wql);

        public static void CheckNamespace(string ns)
        {
            if (StubsFile.Section("wmi") is JObject wmi)
                FindNamespace(wmi, ns);
        }

        public static ManagementObjectCollection Query(string ns, string wql)
        {
            var found = new List<ManagementBaseObject>();
            if (StubsFile.Section("wmi") is JObject wmi)
                found.AddRange(Run(FindNamespace(wmi, ns), wql ?? string.Empty));
            return new ManagementObjectCollection(found);
        }

        /// <summary>"\\.\root\CIMV2", "//localhost/root/cimv2", "root\cimv2" and null all give "root\cimv2" (compared ignoring case).</summary>
        private static string NamespaceName(string ns) =>
            Regex.Replace(string.IsNullOrWhiteSpace(ns) ? @"root\cimv2" : ns.Trim().Replace('/', '\\'), @"^\\\\[^\\]*\\", string.Empty);

        private static JObject FindNamespace(JObject wmi, string ns) =>
            wmi.Properties().FirstOrDefault(p => string.Equals(NamespaceName(p.Name), NamespaceName(ns), IgnoreCase))?.Value as JObject
            ?? throw new ManagementException("Invalid namespace");

        private static List<ManagementObject> Run(JObject ns, string wql)
        {
            var match = SelectQuery.Match(wql);
            if (match.Success)
                return Select(ns, match.Groups["class"].Value, match.Groups["props"].Value,
                              match.Groups["where"].Success ? match.Groups["where"].Value : null);
            match = AssociatorsQuery.Match(wql);
            if (match.Success)
                return AssociatorsOf(ns, match.Groups["path"].Value);
            throw new ManagementException("Invalid query");
        }

        private static List<ManagementObject> Select(JObject ns, string className, string props, string where)
        {
            var cls = ns.Properties().FirstOrDefault(p => p.Name != "@types" && string.Equals(p.Name, className, IgnoreCase));
            if (!(cls?.Value is JArray instances))
                throw new ManagementException("Invalid class");
            var types = TypesOf(ns, cls.Name);
            var schema = (types?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>())
                .Concat(instances.OfType<JObject>().SelectMany(PropertyNames))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var selected = props.Trim() == "*" ? null : props.Split(',').Select(p => p.Trim()).ToList();
            var condition = where == null ? null : new Parser(where).Condition();

            var result = new List<ManagementObject>();
            foreach (var instance in instances.OfType<JObject>())
            {
                var all = schema.Select(name => Property(instance, name, types, ns)).ToList();
                if (condition == null || condition(name => ValueOf(all, name)))
                    result.Add(new ManagementObject(cls.Name, selected == null ? all
                        : all.Where(p => selected.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList(), instance));
            }
            return result;
        }

        /// <summary>{Class.Key="value"}: what the "@associators" entries of that instance select.</summary>
        private static List<ManagementObject> AssociatorsOf(JObject ns, string path)
        {
            var parser = new Parser(path);
            var className = parser.Identifier();
            parser.Expect(".");
            var key = parser.Identifier();
            parser.Expect("=");
            var value = parser.Literal();
            parser.End();

            var sources = Select(ns, className, "*", null)
                .Where(o => Parser.Test("=", ValueOf(o.Properties.Cast<PropertyData>(), key), value)).ToList();
            if (sources.Count == 0)
                throw new ManagementException("Not found");
            return sources.SelectMany(s => (s.Json["@associators"] as JArray ?? new JArray())
                                           .SelectMany(entry => Run(ns, "SELECT * FROM " + entry))).ToList();
        }

        private static object ValueOf(IEnumerable<PropertyData> properties, string name) =>
            properties.FirstOrDefault(p => string.Equals(p.Name, name, IgnoreCase))?.Value;

        private static IEnumerable<string> PropertyNames(JObject instance) =>
            instance.Properties().Select(p => p.Name).Where(n => !n.StartsWith("@") && !n.StartsWith("__"));

        private static JObject TypesOf(JObject ns, string className) =>
            (ns["@types"] as JObject)?.GetValue(className ?? string.Empty, IgnoreCase) as JObject;

        private static PropertyData Property(JObject instance, string name, JObject types, JObject ns) =>
            new PropertyData(name, Convert(instance.GetValue(name, IgnoreCase), types?.GetValue(name, IgnoreCase)?.ToString(), ns));

        private static object Convert(JToken token, string cim, JObject ns)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token is JArray list)
            {
                var items = list.Select(item => Convert(item, cim, ns)).ToList();
                var kinds = items.Where(i => i != null).Select(i => i.GetType()).Distinct().ToList();
                var array = Array.CreateInstance(cim != null ? CimTypes[cim] : kinds.Count == 0 ? typeof(string) : kinds.Count == 1 ? kinds[0] : typeof(object), items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }
            if (token is JObject embedded)
            {
                var className = embedded.GetValue("__CLASS", IgnoreCase)?.ToString() ?? string.Empty;
                var types = TypesOf(ns, className);
                return new ManagementBaseObject(className, PropertyNames(embedded).Select(n => Property(embedded, n, types, ns)).ToList(), embedded);
            }

            var value = ((JValue)token).Value;
            if (cim == null)
                return value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : value;
            if (CimTypes[cim] == typeof(char))
                return value is string s ? (s.Length > 0 ? s[0] : '\0') : (char)System.Convert.ToUInt16(value);
            return System.Convert.ChangeType(value, CimTypes[cim], Invariant);
        }

        /// <summary>The CIM types that "@types" gives, as the CLR types WMI boxes them in.</summary>
        private static readonly Dictionary<string, Type> CimTypes = new Dictionary<string, Type>
        {
            ["uint16"] = typeof(ushort), ["uint32"] = typeof(uint), ["uint64"] = typeof(ulong), ["char16"] = typeof(char)
        };

        /// <summary>Reads a WHERE condition, or an object path, of WQL.</summary>
        private sealed class Parser
        {
            private static readonly Regex Token = new Regex(
                @"\s*(?:(?<v>'(?:\\.|[^'\\])*'|""(?:\\.|[^""\\])*""|-?\d+(?:\.\d+)?)|(?<i>[A-Za-z_]\w*)|(?<o><>|[=.])|(?<bad>\S))", RegexOptions.Singleline);
            private readonly List<(char kind, string text, object value)> _tokens = new List<(char, string, object)>(); // kind: v(alue), i(dentifier), o(perator)
            private int _next;

            public Parser(string text)
            {
                foreach (Match m in Token.Matches(text))
                    if (m.Groups["bad"].Success)
                        throw Invalid();
                    else if (m.Groups["i"].Success || m.Groups["o"].Success)
                        _tokens.Add((m.Groups["i"].Success ? 'i' : 'o', m.Value.Trim(), null));
                    else
                    {
                        var v = m.Groups["v"].Value;
                        _tokens.Add(('v', null, v[0] == '\'' || v[0] == '"'
                            ? Regex.Replace(v.Substring(1, v.Length - 2), @"\\(.)", "$1", RegexOptions.Singleline)
                            : (object)decimal.Parse(v, Invariant)));
                    }
            }

            private static ManagementException Invalid() => new ManagementException("Invalid query");
            private bool Is(char kind, string text = null) =>
                _next < _tokens.Count && _tokens[_next].kind == kind && (text == null || string.Equals(_tokens[_next].text, text, IgnoreCase));
            private bool Word(string keyword) => Is('i', keyword) && ++_next > 0;
            public void Expect(string op) { if (!Is('o', op)) throw Invalid(); _next++; }
            public void End() { if (_next != _tokens.Count) throw Invalid(); }
            public string Identifier() => Is('i') ? _tokens[_next++].text : throw Invalid();
            public object Literal() => Is('v') ? _tokens[_next++].value : throw Invalid();

            /// <summary>The whole text as a test of an object, given as its property values by name.</summary>
            public Cond Condition()
            {
                var condition = Or();
                End();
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
                    bool isNot = Word("NOT");
                    if (!Word("NULL"))
                        throw Invalid();
                    return o => (left(o) == null) != isNot;
                }
                if (Word("LIKE"))
                {
                    var pattern = Operand();
                    return o => Like(left(o), pattern(o));
                }
                if (!(Is('o', "=") || Is('o', "<>")))
                    throw Invalid();
                var op = _tokens[_next++].text;
                var right = Operand();
                return o => Test(op, left(o), right(o));
            }

            private Func<Func<string, object>, object> Operand()
            {
                if (Is('v'))
                {
                    var value = Literal();
                    return o => value;
                }
                var name = Identifier();
                if (name.Equals("TRUE", IgnoreCase) || name.Equals("FALSE", IgnoreCase))
                {
                    var value = name.Equals("TRUE", IgnoreCase);
                    return o => value;
                }
                return o => o(name);
            }

            /// <summary>= or &lt;&gt;: numbers compare as numbers, anything else as text ignoring case; NULL equals only NULL.</summary>
            public static bool Test(string op, object a, object b)
            {
                var equal = a == null || b == null ? a == b
                    : (IsNumber(a) || IsNumber(b)) && Number(a, out var x) && Number(b, out var y) ? x == y
                    : string.Equals(Text(a), Text(b), IgnoreCase);
                return op == "=" ? equal : !equal;
            }

            private static bool IsNumber(object v) => v is IConvertible && !(v is string || v is bool || v is char);

            private static bool Number(object v, out decimal d)
            {
                d = 0;
                if (v is string s)
                    return decimal.TryParse(s, NumberStyles.Float, Invariant, out d);
                if (!IsNumber(v) || v is double n && (double.IsNaN(n) || double.IsInfinity(n)))
                    return false;
                d = System.Convert.ToDecimal(v, Invariant);
                return true;
            }

            private static string Text(object v) => System.Convert.ToString(v, Invariant);

            /// <summary>WQL LIKE, with % for any text.</summary>
            private static bool Like(object value, object pattern)
            {
                return value != null && pattern != null && Regex.IsMatch(Text(value),
                    "^" + Regex.Escape(Text(pattern)).Replace("%", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
        }
    }
}
