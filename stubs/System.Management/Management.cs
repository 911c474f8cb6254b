// Stand-in for WMI's System.Management, which Mono lacks (its own throws NotImplementedException).
// Only the members InstallIIS calls: a query of Win32_OperatingSystem yields this system as one object,
// its ProductType taken from WINDOWS_PRODUCT_TYPE (1 workstation, 3 server; 1 when unset);
// a query of any other class yields no objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            // Only the class after FROM counts; WHERE clauses are ignored, unlike WMI, which
            // filters.
            string className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (className.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                string productType = Environment.GetEnvironmentVariable("WINDOWS_PRODUCT_TYPE");
                ManagementObject system = new ManagementObject();
                system.Properties["ProductType"] = productType == null ? 1U : uint.Parse(productType);
                objects.Add(system);
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName];
        }
    }
}
