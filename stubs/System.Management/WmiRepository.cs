/*
 * Stand-in for the Windows WMI service: the class instances of each WMI namespace, and the events
 * the service would raise, come from a JSON repository file whose path the WMI_REPOSITORY
 * environment variable gives. The file is read again on every query. Layout:
 *   { "namespaces": { "root\\cimv2": { "Win32_BIOS": [ { "SMBIOSBIOSVersion": "..." } ] },
 *                     "root\\Vendor\\NS": { "Derived : Base": [ ... ] } },
 *     "events": [ { "__NAMESPACE": "root\\cimv2", "__CLASS": "__InstanceCreationEvent",
 *                   "__DERIVATION": [ "__InstanceOperationEvent" ],
 *                   "TargetInstance": { "__CLASS": "Win32_PnPEntity", "PNPDeviceID": "..." } } ] }
 * A class key "Derived : Base" also answers queries FROM Base; an empty list declares a class with
 * no instances. Associations are instances of the association class whose reference properties
 * hold object paths such as \\HOST\root\cimv2:Win32_DiskDrive.DeviceID="\\\\.\\PHYSICALDRIVE0".
 * JSON values are given as read (numbers as long/double, arrays as object[], objects as embedded
 * instances); WMI datetimes stay CIM strings.
 * WQL: SELECT * or a property list FROM a class [WITHIN n] [WHERE p = literal AND ...], with ISA
 * 'Class' on embedded instances and dotted property names; ASSOCIATORS OF {path} WHERE
 * AssocClass = X. String comparison is case-insensitive as in WMI.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    internal static class WmiRepository
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly Regex Select = new Regex(
            @"^\s*select\s+(?<props>.+?)\s+from\s+(?<class>\w+)(?:\s+within\s+[\d.]+)?(?:\s+where\s+(?<where>.+?))?\s*$", Options);

        private static readonly Regex Associators = new Regex(
            @"^\s*associators\s+of\s+\{(?<path>.*)\}\s+where\s+assocclass\s*=\s*(?<class>\w+)\s*$", Options);

        private static readonly Regex Condition = new Regex(
            @"\G\s*(?<prop>[\w.]+)\s*(?<op>=|isa\b)\s*(?<lit>'(?:\\.|[^'\\])*'|""(?:\\.|[^""\\])*""|[^\s'""]+)\s*(?:and\b|$)", Options);

        private static readonly Regex ObjectPath = new Regex(@"^(?:\\\\[^:]*:)?(?<class>\w+)\.(?<keys>.+)$", Options);

        private static readonly Regex PathKey = new Regex(
            @"\G\s*(?<name>\w+)\s*=\s*(?:""(?<dq>(?:\\.|[^""\\])*)""|'(?<sq>[^']*)'|(?<num>[^,\s]+))\s*(?:,|$)", Options);

        internal static List<ManagementBaseObject> Query(string scope, string wql)
        {
            var ns = Namespace(Load(), scope);
            var instances = ns.Properties()
                .SelectMany(cls => ((JArray)cls.Value).Select(row => ToObject(ClassChain(cls.Name), (JObject)row)))
                .ToList();

            var assoc = Associators.Match(wql);
            if (assoc.Success)
            {
                var source = Resolve(instances, assoc.Groups["path"].Value) ?? throw new ManagementException("Not found");
                var result = new List<ManagementBaseObject>();
                foreach (var link in instances.Where(o => o.IsA(assoc.Groups["class"].Value)))
                {
                    var ends = link.Properties.Values.OfType<string>().Select(p => Resolve(instances, p)).Where(o => o != null).ToList();
                    if (ends.Contains(source))
                    {
                        result.AddRange(ends.Where(o => o != source && !result.Contains(o)));
                    }
                }

                return result;
            }

            var select = Select.Match(wql);
            if (!select.Success)
            {
                throw new ManagementException("Invalid query");
            }

            var className = select.Groups["class"].Value;
            if (!ns.Properties().Any(cls => ClassChain(cls.Name).Contains(className, StringComparer.OrdinalIgnoreCase)))
            {
                throw new ManagementException("Invalid class");
            }

            var props = select.Groups["props"].Value.Trim();
            return instances
                .Where(o => o.IsA(className) && Matches(o, select.Groups["where"].Value))
                .Select(o => props == "*" ? o : Project(o, props.Split(',').Select(p => p.Trim())))
                .ToList();
        }

        /// <summary>
        /// The events of the namespace that match a WQL event query, in file order.
        /// </summary>
        internal static List<ManagementBaseObject> Events(string scope, string wql)
        {
            var repository = Load();
            Namespace(repository, scope);
            var select = Select.Match(wql);
            if (!select.Success)
            {
                throw new ManagementException("Invalid query");
            }

            return ((JArray)repository["events"] ?? new JArray())
                .Cast<JObject>()
                .Where(e => SameNamespace((string)e["__NAMESPACE"], scope))
                .Select(e => ToObject(null, e))
                .Where(e => e.IsA(select.Groups["class"].Value) && Matches(e, select.Groups["where"].Value))
                .ToList();
        }

        private static JObject Load()
        {
            var path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path))
            {
                throw new ManagementException("WMI_REPOSITORY is not set");
            }

            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private static JObject Namespace(JObject repository, string scope)
        {
            var ns = ((JObject)repository["namespaces"])?.Properties().FirstOrDefault(p => SameNamespace(p.Name, scope));
            return (JObject)ns?.Value ?? throw new ManagementException("Invalid namespace");
        }

        /// <summary>
        /// Compares namespace paths without case and without a leading \\server\ part.
        /// </summary>
        private static bool SameNamespace(string a, string b)
        {
            Func<string, string> local = s => Regex.Replace(s ?? string.Empty, @"^\\\\[^\\]+\\", string.Empty);
            return string.Equals(local(a), local(b), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "Derived : Base" gives the class followed by the classes it derives from.
        /// </summary>
        private static string[] ClassChain(string key)
        {
            return key.Split(':').Select(c => c.Trim()).ToArray();
        }

        /// <summary>
        /// Turns a JSON object into an instance; without a class chain the object names its own
        /// class in __CLASS and its base classes in __DERIVATION.
        /// </summary>
        private static ManagementBaseObject ToObject(string[] classes, JObject json)
        {
            classes = classes ?? new[] { (string)json["__CLASS"] }
                .Concat(((JArray)json["__DERIVATION"] ?? new JArray()).Select(c => (string)c)).ToArray();
            return new ManagementBaseObject(classes, json.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value)));
        }

        private static object ToValue(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    return ToObject(null, obj);
                case JArray array:
                    return array.Select(ToValue).ToArray();
                default:
                    return ((JValue)token).Value;
            }
        }

        private static ManagementBaseObject Project(ManagementBaseObject o, IEnumerable<string> names)
        {
            return new ManagementBaseObject(
                new[] { (string)o.Properties["__CLASS"] },
                names.Where(o.Properties.ContainsKey).ToDictionary(n => n, n => o.Properties[n]));
        }

        /// <summary>
        /// Evaluates "p = literal AND q ISA 'Class' ..." on an instance; a missing property never
        /// matches.
        /// </summary>
        private static bool Matches(ManagementBaseObject o, string where)
        {
            var position = 0;
            while (position < where.Length)
            {
                var m = Condition.Match(where, position);
                if (!m.Success)
                {
                    throw new ManagementException("Invalid query");
                }

                var value = Lookup(o, m.Groups["prop"].Value);
                var literal = m.Groups["lit"].Value;
                if (literal[0] == '\'' || literal[0] == '"')
                {
                    literal = Regex.Replace(literal.Substring(1, literal.Length - 2), @"\\(.)", "$1");
                }

                var match = m.Groups["op"].Value == "="
                    ? value != null && !(value is ManagementBaseObject) && SameText(value, literal)
                    : value is ManagementBaseObject embedded && embedded.IsA(literal);
                if (!match)
                {
                    return false;
                }

                position = m.Index + m.Length;
            }

            return true;
        }

        private static object Lookup(ManagementBaseObject o, string dottedName)
        {
            object value = o;
            foreach (var name in dottedName.Split('.'))
            {
                if (!(value is ManagementBaseObject current) || !current.Properties.TryGetValue(name, out value))
                {
                    return null;
                }
            }

            return value;
        }

        private static bool SameText(object value, string text)
        {
            return string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds the instance an object path such as Class.Key="v" or \\HOST\ns:Class.Key='v' names;
        /// double-quoted values take backslash escapes, single-quoted ones are literal.
        /// </summary>
        private static ManagementBaseObject Resolve(List<ManagementBaseObject> instances, string path)
        {
            var m = ObjectPath.Match(path.Trim());
            if (!m.Success)
            {
                return null;
            }

            var keys = new Dictionary<string, string>();
            var text = m.Groups["keys"].Value;
            var position = 0;
            while (position < text.Length)
            {
                var key = PathKey.Match(text, position);
                if (!key.Success)
                {
                    return null;
                }

                keys[key.Groups["name"].Value] = key.Groups["dq"].Success
                    ? Regex.Replace(key.Groups["dq"].Value, @"\\(.)", "$1")
                    : key.Groups["sq"].Success ? key.Groups["sq"].Value : key.Groups["num"].Value;
                position = key.Index + key.Length;
            }

            return instances.FirstOrDefault(o => o.IsA(m.Groups["class"].Value)
                && keys.All(k => o.Properties.TryGetValue(k.Key, out var v) && v != null && SameText(v, k.Value)));
        }
    }
}
