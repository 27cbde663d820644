// A stand-in for Windows Management Instrumentation (System.Management), which Linux lacks.
// It holds only what LanroVio's MachineIdentity calls, and answers from this machine:
// Win32_BIOS from /sys/class/dmi or /etc/machine-id, Win32_NetworkAdapterConfiguration from /sys/class/net.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; set; }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> _properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly List<ManagementObject> _objects;

        public ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        /// <summary>Takes a WQL query such as "select * from Win32_BIOS", or a bare class name.</summary>
        public ManagementObjectSearcher(string queryString)
        {
            Query = new ObjectQuery(queryString);
        }

        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get()
        {
            string[] words = Query.QueryString.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The class follows "from"; where there is no "from", the string is the class name.
            string className = words[Array.FindIndex(words, w => w.Equals("from", StringComparison.OrdinalIgnoreCase)) + 1];
            var objects = new List<ManagementObject>();
            if (className.Equals("Win32_BIOS", StringComparison.OrdinalIgnoreCase))
            {
                objects.Add(new ManagementObject(new Dictionary<string, object> { ["SerialNumber"] = BiosSerialNumber() }));
            }
            else if (className.Equals("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string adapter in Directory.GetDirectories("/sys/class/net").OrderBy(d => d, StringComparer.Ordinal))
                {
                    string address = File.ReadAllText(Path.Combine(adapter, "address")).Trim().ToUpperInvariant();
                    // Loopback and interfaces without a hardware address carry all zeros.
                    if (address.Replace(":", "").Trim('0') != "")
                    {
                        objects.Add(new ManagementObject(new Dictionary<string, object> { ["MacAddress"] = address }));
                    }
                }
            }
            return new ManagementObjectCollection(objects);
        }

        private static string BiosSerialNumber()
        {
            try
            {
                return File.ReadAllText("/sys/class/dmi/id/product_serial").Trim();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return File.ReadAllText("/etc/machine-id").Trim();
            }
        }
    }
}
