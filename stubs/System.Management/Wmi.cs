// Stand-in for Windows' WMI, built as System.Management and used off Windows in place of the
// framework's: it runs the WQL that MiveZa sends (SELECT ... FROM ... [WHERE ...] and
// ASSOCIATORS OF {path} WHERE ResultClass = ...) against the machine described by wmi.txt in
// the host folder: MIVEZA_HOST, or else stubs/host.
//
// wmi.txt: a "[namespace:Class]" line starts an instance; "Name = value" or "Name: type = value"
// lines set its properties. Types: string (the default), bool, char16, sint8..sint64,
// uint8..uint64, real32, real64, datetime (a CIM datetime string), ref (an object path such as
// Class.Key="value", for association classes), and arrays "type[]" of comma-separated items.
// A property not written is null.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class EnumerationOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class ManagementBaseObject
    {
        internal readonly string Namespace, ClassName;
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> References = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal string[] Selected;   // the query's properties; null for all

        internal ManagementBaseObject(string ns, string cls) { Namespace = ns; ClassName = cls; }

        public object this[string name]
        {
            get
            {
                // A property left out of the query throws ArgumentException in this stub, where
                // System.Management throws ManagementException. With SELECT *, any name, even one
                // the class lacks, gives null here instead of throwing.
                if (Selected != null && !Selected.Contains(name, StringComparer.OrdinalIgnoreCase))
                    throw new ArgumentException("Not found: " + name);
                object v;
                Properties.TryGetValue(name, out v);
                return v;
            }
        }

        internal ManagementBaseObject Select(string[] names)
        {
            var o = (ManagementBaseObject)MemberwiseClone();
            o.Selected = names;
            return o;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementBaseObject> items;
        internal ManagementObjectCollection(List<ManagementBaseObject> l) { items = l; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string scope, query;

        public ManagementObjectSearcher(string scope, string query) { this.scope = scope; this.query = query; }

        /// <summary>
        /// Get never reads Options, Timeout included, in this stub, while System.Management applies
        /// Timeout to the query.
        /// </summary>
        public EnumerationOptions Options { get; } = new EnumerationOptions();

        public ManagementObjectCollection Get()
        {
            // Each Get rereads wmi.txt. The scope must equal a namespace from the file, apart from
            // case, so a scope with a server prefix such as \\.\root\cimv2 finds nothing here,
            // though System.Management accepts it.
            List<ManagementBaseObject> all = HostData.Load()
                .Where(o => string.Equals(o.Namespace, scope, StringComparison.OrdinalIgnoreCase)).ToList();
            return new ManagementObjectCollection(Wql.Run(all, query));
        }

        public void Dispose() { }
    }

    public static class ManagementDateTimeConverter
    {
        // "yyyymmddHHMMSS.mmmmmmsUUU": local time of the machine, UUU minutes east of UTC.
        public static DateTime ToDateTime(string dmtf)
        {
            DateTime t = DateTime.ParseExact(dmtf.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offset = int.Parse(dmtf.Substring(21), CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(t.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
        }
    }

    static class HostData
    {
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>
        {
            { "string", typeof(string) }, { "datetime", typeof(string) }, { "ref", typeof(string) },
            { "bool", typeof(bool) }, { "char16", typeof(char) }, { "real32", typeof(float) }, { "real64", typeof(double) },
            { "sint8", typeof(sbyte) }, { "sint16", typeof(short) }, { "sint32", typeof(int) }, { "sint64", typeof(long) },
            { "uint8", typeof(byte) }, { "uint16", typeof(ushort) }, { "uint32", typeof(uint) }, { "uint64", typeof(ulong) },
        };

        internal static string Folder()
        {
            string env = Environment.GetEnvironmentVariable("MIVEZA_HOST");
            if (!string.IsNullOrEmpty(env)) return env;
            return typeof(HostData).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "HostFolder").Value;
        }

        internal static List<ManagementBaseObject> Load()
        {
            var list = new List<ManagementBaseObject>();
            string path = Path.Combine(Folder(), "wmi.txt");
            if (!File.Exists(path)) return list;
            ManagementBaseObject cur = null;
            string[] lines = File.ReadAllLines(path);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line == "" || line.StartsWith("#")) continue;
                Match h = Regex.Match(line, @"^\[(.+):(\w+)\]$");
                if (h.Success) { cur = new ManagementBaseObject(h.Groups[1].Value, h.Groups[2].Value); list.Add(cur); continue; }
                Match p = Regex.Match(line, @"^(\w+)\s*(?::\s*(\w+)(\[\])?)?\s*=\s*(.*)$");
                if (!p.Success || cur == null || (p.Groups[2].Success && !Types.ContainsKey(p.Groups[2].Value)))
                    throw new FormatException(path + ":" + (n + 1) + ": " + lines[n]);
                string type = p.Groups[2].Success ? p.Groups[2].Value : "string";
                string name = p.Groups[1].Value, text = p.Groups[4].Value;
                if (type == "ref") cur.References.Add(name);
                if (!p.Groups[3].Success) { cur.Properties[name] = Value(type, text); continue; }
                string[] items = text.Split(',').Select(x => x.Trim()).Where(x => x != "").ToArray();
                Array a = Array.CreateInstance(Types[type], items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Value(type, items[i]), i);
                cur.Properties[name] = a;
            }
            return list;
        }

        static object Value(string type, string text)
        {
            return Convert.ChangeType(text, Types[type], CultureInfo.InvariantCulture);
        }
    }

    static class Wql
    {
        const RegexOptions Ci = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        // A literal: 'text', "text" with backslash escapes, or a bare word or number.
        const string Literal = @"(?:'([^']*)'|""((?:[^""\\]|\\.)*)""|([^\s'""]+))";

        static string Text(Match m, int first)
        {
            if (m.Groups[first].Success) return m.Groups[first].Value;
            if (m.Groups[first + 1].Success) return Regex.Unescape(m.Groups[first + 1].Value);
            return m.Groups[first + 2].Value;
        }

        static bool Is(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        static bool Equal(ManagementBaseObject o, string prop, string value)
        {
            object v;
            return o.Properties.TryGetValue(prop, out v) && v != null && Is(Convert.ToString(v, CultureInfo.InvariantCulture), value);
        }

        internal static List<ManagementBaseObject> Run(List<ManagementBaseObject> all, string query)
        {
            Match a = Regex.Match(query, @"^\s*ASSOCIATORS\s+OF\s+\{(.+)\}\s+WHERE\s+ResultClass\s*=\s*(\w+)\s*$", Ci);
            if (a.Success)
            {
                ManagementBaseObject source = Resolve(all, a.Groups[1].Value);
                var result = new List<ManagementBaseObject>();
                // The instances that an association instance links to the source.
                foreach (ManagementBaseObject link in all.Where(o => o.References.Count > 0))
                {
                    List<ManagementBaseObject> ends = link.References.Select(r => Resolve(all, (string)link.Properties[r])).ToList();
                    if (source == null || !ends.Contains(source)) continue;
                    foreach (ManagementBaseObject o in ends)
                        if (o != null && o != source && Is(o.ClassName, a.Groups[2].Value) && !result.Contains(o)) result.Add(o);
                }
                return result;
            }
            Match s = Regex.Match(query, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", Ci);
            // Any query outside these SELECT and ASSOCIATORS OF forms throws ArgumentException in
            // this stub. System.Management reports an invalid query as a ManagementException.
            if (!s.Success) throw new ArgumentException("Invalid query: " + query);
            string[] names = s.Groups[1].Value.Trim() == "*" ? null : s.Groups[1].Value.Split(',').Select(x => x.Trim()).ToArray();
            List<Func<ManagementBaseObject, bool>> where = s.Groups[3].Success ? Conditions(s.Groups[3].Value) : new List<Func<ManagementBaseObject, bool>>();
            return all.Where(o => Is(o.ClassName, s.Groups[2].Value) && where.All(c => c(o))).Select(o => o.Select(names)).ToList();
        }

        // Conditions joined by AND: Prop = literal, Prop IS NOT NULL.
        static List<Func<ManagementBaseObject, bool>> Conditions(string text)
        {
            var list = new List<Func<ManagementBaseObject, bool>>();
            var cond = new Regex(@"\G\s*(?:(\w+)\s+IS\s+NOT\s+NULL|(\w+)\s*=\s*" + Literal + @")\s*(AND\s|$)", Ci);
            for (int pos = 0; pos < text.Length;)
            {
                Match m = cond.Match(text, pos);
                if (!m.Success) throw new ArgumentException("Invalid query: " + text);
                pos = m.Index + m.Length;
                if (m.Groups[1].Success)
                {
                    string prop = m.Groups[1].Value;
                    list.Add(o => { object v; o.Properties.TryGetValue(prop, out v); return v != null; });
                }
                else
                {
                    string prop = m.Groups[2].Value, value = Text(m, 3);
                    list.Add(o => Equal(o, prop, value));
                }
            }
            return list;
        }

        // An object path, Class.Key="value".
        static ManagementBaseObject Resolve(List<ManagementBaseObject> all, string path)
        {
            Match m = Regex.Match(path.Trim(), @"^(\w+)\.(\w+)\s*=\s*" + Literal + "$", Ci);
            if (!m.Success) return null;
            string value = Text(m, 3);
            return all.FirstOrDefault(o => Is(o.ClassName, m.Groups[1].Value) && Equal(o, m.Groups[2].Value, value));
        }
    }
}
