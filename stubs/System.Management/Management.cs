// Stand-in for WMI (System.Management), in place of Mono's, which throws NotImplementedException.
// It has only the members the code calls. Every answer comes from the "wmi" section of the stand-in
// file (EVRITRA_STUBS_FILE). That section maps each namespace to its classes, and each class to a
// list of instances. An instance is a JSON object of properties, keyed by their WMI names:
//
//   "wmi": {
//     "root\\cimv2": {
//       "Win32_NetworkAdapterConfiguration": [ { "IPEnabled": true, "IPAddress": ["10.0.0.2"] } ]
//     },
//     "root\\Microsoft\\Windows\\Storage": {
//       "@types": { "MSFT_Partition": { "PartitionNumber": "uint32", "Size": "uint64", "DriveLetter": "char16" } },
//       "MSFT_Disk": [ { "Number": 0, "ObjectId": "{1}\\\\?\\disk0", "@associators": [ "MSFT_Partition WHERE DiskNumber = 0" ] } ],
//       "MSFT_Partition": [ { "DiskNumber": 0, "PartitionNumber": 1, "Size": 536870912, "DriveLetter": "C" } ]
//     }
//   }
//
// Namespace names are matched case-insensitively, with or without a leading "\\.\" or "\\machine\".
// A missing scope means root\cimv2. Class names are matched case-insensitively. A class has the
// properties that its "@types" entry or any of its instances name. If an instance leaves one of them
// out, that property is null for that instance.
//
// Values: WMI returns each value boxed as its exact CIM type, and the code unboxes it with casts such
// as (ushort), (uint), (ulong), (char) and (bool). JSON cannot carry that type, so:
//  - A property that has an entry in its namespace's optional "@types" object (class, then
//    property, then CIM type) gets that type's CLR type. The CIM types are uint8, sint8, uint16,
//    sint16, uint32, sint32, uint64, sint64, real32, real64, boolean, char16, string, datetime (a
//    string, as in WMI) and object. For a JSON list, the CIM type is the element type.
//  - Any other property: a string stays a string; an integer becomes int (long, then ulong, if it
//    does not fit); any other number becomes double; true/false become bool; null stays null.
//  - A list becomes an array: string[], int[], bool[], double[] or ManagementBaseObject[] if all
//    its elements are of one kind, object[] if they are mixed, and string[] if it is empty.
//  - A JSON object becomes an embedded ManagementBaseObject, whose "__CLASS" key names its class.
// So give a type in "@types" for each value that the code unboxes: an int does not unbox as a
// ushort, uint, ulong or char.
//
// WQL: SELECT a,b|* FROM Class [WHERE ...], with =, <>, [NOT] LIKE (% for any text),
// IS [NOT] NULL, NOT, AND, OR, '...' or "..." strings with \\, \', \" escapes,
// numbers, and TRUE/FALSE. Property names and string comparisons ignore case.
// ASSOCIATORS OF {Class.Key="value"} returns what the "@associators" list of the named instance
// selects; each entry there is "Class [WHERE ...]" in the same namespace.
//
// Errors are ManagementExceptions, raised as WMI raises them:
//  - Get() or Connect(): "Invalid namespace", "Invalid class", "Invalid query", and "Not found"
//    when the instance named by ASSOCIATORS OF does not exist;
//  - the indexer: "Not found" for a property the object does not carry.
// With no stand-in file, or no "wmi" section in it, every query returns nothing.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementException : ExternalException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementPath
    {
        internal ManagementPath(string className) { ClassName = className; }
        public string ClassName { get; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) { Namespace = path; }
        internal string Namespace { get; }
        public void Connect() => WmiStandIn.CheckNamespace(Namespace);
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query) { QueryString = query; }
        public virtual string QueryString { get; set; }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery(string query) : base(query) { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _namespace, _query;
        public ManagementObjectSearcher(string scope, string queryString) { _namespace = scope; _query = queryString; }
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { _namespace = scope?.Namespace; _query = query?.QueryString; }
        public ManagementObjectCollection Get() => WmiStandIn.Query(_namespace, _query);
        public void Dispose() { }
    }

    public class ManagementClass
    {
        private readonly string _path;
        /// <summary>path: a class in root\cimv2.</summary>
        public ManagementClass(string path) { _path = path; }
        public ManagementObjectCollection GetInstances() => WmiStandIn.Query(null, "SELECT * FROM " + _path);
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;
        internal ManagementObjectCollection(List<ManagementBaseObject> objects) { _objects = objects; }
        public IEnumerator<ManagementBaseObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementBaseObject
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
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, List<PropertyData> properties, JObject json) : base(className, properties, json) { }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _properties;
        internal PropertyDataCollection(List<PropertyData> properties) { _properties = properties; }
        public IEnumerator GetEnumerator() => _properties.GetEnumerator();
    }
}
