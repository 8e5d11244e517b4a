// Stand-in for WMI (System.Management), in place of Mono's, which throws NotImplementedException; only the
// members the code calls. It answers from the "wmi" section of the stand-in file (EVRITRA_STUBS_FILE): namespace,
// then class, then the list of its instances, each a JSON object of properties by WMI name, e.g.
//   "root\\Microsoft\\Windows\\Storage": {
//     "@types": { "MSFT_Partition": { "PartitionNumber": "uint32", "Size": "uint64", "DriveLetter": "char16" } },
//     "MSFT_Disk": [ { "Number": 0, "ObjectId": "disk0", "@associators": [ "MSFT_Partition WHERE DiskNumber = 0" ] } ],
//     "MSFT_Partition": [ { "DiskNumber": 0, "PartitionNumber": 1, "Size": 536870912, "DriveLetter": "C" } ] }
// Names ignore case; no scope is root\cimv2; a property that an instance leaves out is null. "@types" gives the CIM
// type (uint16, uint32, uint64 or char16; for a list, of its elements) of a value that the code unboxes; other values
// keep their JSON kind (an integer is an int, or a long if larger), a list is an array of them, a JSON object is an
// embedded object whose "__CLASS" names its class. WQL: SELECT a,b|* FROM Class [WHERE ...] with =, <>, LIKE
// (% for any text), IS NOT NULL, NOT, AND, OR, TRUE/FALSE, numbers and '...' or "..." strings (\ escapes); values
// compare as text. ASSOCIATORS OF {Class.Key="value"} gives what the "@associators" entries ("Class [WHERE ...]")
// of that instance select. Errors are ManagementExceptions: "Invalid namespace", "Invalid class", "Invalid query",
// and "Not found" for a property that an object lacks. With no "wmi" section, every query returns nothing.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    /// <summary>
    /// Derives from ExternalException in this stub; in System.Management, ManagementException
    /// derives from SystemException.
    /// </summary>
    public class ManagementException : ExternalException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementPath
    {
        internal ManagementPath(string className) => ClassName = className;

        public string ClassName { get; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) => Namespace = path;

        internal string Namespace { get; }

        public void Connect() => WmiStandIn.CheckNamespace(Namespace);
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query) => QueryString = query;

        public string QueryString { get; }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery(string query) : base(query)
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _namespace, _query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _namespace = scope;
            _query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope?.Namespace, query.QueryString)
        {
        }

        public ManagementObjectCollection Get() => WmiStandIn.Query(_namespace, _query);

        public void Dispose()
        {
        }
    }

    public class ManagementClass
    {
        private readonly string _path;

        /// <summary>path: a class in root\cimv2.</summary>
        public ManagementClass(string path) => _path = path;

        public ManagementObjectCollection GetInstances() => WmiStandIn.Query(null, "SELECT * FROM " + _path);
    }

    /// <summary>
    /// Enumerates as IEnumerable&lt;ManagementBaseObject&gt;, so LINQ works without Cast, unlike
    /// System.Management, whose collection is only non-generic IEnumerable.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects) => _objects = objects;

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        private readonly List<PropertyData> _properties;

        internal ManagementBaseObject(string className, List<PropertyData> properties, JObject json)
        {
            ClassPath = new ManagementPath(className);
            Properties = new PropertyDataCollection(_properties = properties);
            Json = json;
        }

        /// <summary>The instance in the stand-in file (for its "@associators").</summary>
        internal JObject Json { get; }
        public ManagementPath ClassPath { get; }
        public PropertyDataCollection Properties { get; }

        public object this[string propertyName]
        {
            get
            {
                foreach (var property in _properties)
                    if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                        return property.Value;
                throw new ManagementException("Not found");
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, List<PropertyData> properties, JObject json) : base(className, properties, json)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _properties;

        internal PropertyDataCollection(List<PropertyData> properties) => _properties = properties;

        public IEnumerator GetEnumerator() => _properties.GetEnumerator();
    }
}
