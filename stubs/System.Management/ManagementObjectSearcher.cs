/*
 * Stand-in for System.Management's data query types (the WMI client on Windows). A searcher runs
 * its WQL against the JSON repository file that WMI_REPOSITORY names (see WmiRepository.cs) and
 * returns the matching class instances; only the members the client calls are here.
 */
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _scope;
        private readonly string _queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _scope = scope;
            _queryString = queryString;
        }

        /// <summary>
        /// Runs the query; an unknown namespace, class or query form throws ManagementException.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiRepository.Query(_scope, _queryString));
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    /// <summary>
    /// A class instance or event: its class with the classes it derives from, and its properties
    /// by case-insensitive name.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly List<string> _classes;
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(IEnumerable<string> classes, Dictionary<string, object> properties)
        {
            _classes = new List<string>(classes);
            _properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
            _properties["__CLASS"] = _classes[0];
        }

        /// <summary>
        /// Throws ManagementException "Not found" when the class has no such property, as WMI does.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            if (!_properties.TryGetValue(propertyName, out var value))
            {
                throw new ManagementException("Not found");
            }

            return value;
        }

        internal IDictionary<string, object> Properties => _properties;

        internal bool IsA(string className)
        {
            return _classes.Exists(c => string.Equals(c, className, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ManagementException : SystemException
    {
        internal ManagementException(string message) : base(message)
        {
        }
    }
}
