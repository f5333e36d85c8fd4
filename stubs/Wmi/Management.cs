// Stand-in for WMI (System.Management) off Windows, where Mono's throws NotImplementedException.
// It answers "SELECT <properties or *> FROM <Class>" with an optional "WHERE <Property>='<value>'"
// from the text file named by WMI_STUB_FILE: a line "[Win32_Class]" opens an instance of that class,
// and "Name=Value" lines below it give its properties. No variable or no file: no instances.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;
        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public IEnumerable<ManagementObject> Get()
        {
            Match query = Regex.Match(_query, @"FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'([^']*)')?", RegexOptions.IgnoreCase);
            string file = Environment.GetEnvironmentVariable("WMI_STUB_FILE");
            var instances = new List<ManagementObject>();
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return instances;
            }
            ManagementObject instance = null;
            foreach (string line in File.ReadAllLines(file).Select(item => item.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    instance = new ManagementObject(line.Substring(1, line.Length - 2));
                    instances.Add(instance);
                }
                else if (instance != null && line.Contains("="))
                {
                    int index = line.IndexOf('=');
                    instance.Properties[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            return instances.Where(item => string.Equals(item.ClassName, query.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                && (!query.Groups[2].Success || item.Properties.TryGetValue(query.Groups[2].Value, out string value) && value == query.Groups[3].Value));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        internal readonly string ClassName;
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal ManagementObject(string className)
        {
            ClassName = className;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!Properties.TryGetValue(propertyName, out string value))
                {
                    // An absent property throws KeyNotFoundException here, where System.Management
                    // throws ManagementException.
                    throw new KeyNotFoundException("Not found: " + propertyName);
                }
                return value;
            }
        }

        public void Dispose()
        {
        }
    }
}
