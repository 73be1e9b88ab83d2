// Stand-in for WMI (System.Management) under Mono on Linux, where the real one throws
// NotImplementedException. It holds only the members that src/MainWindow_Log.cs calls and
// answers its four queries from Linux's own data; any other class or path throws, as WMI does.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Wmi.Instances(className));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>Runs "select * from Class".</summary>
        public ManagementObjectCollection Get()
        {
            // Only the text after " from " is used, so the select list is ignored and every
            // property comes back, and a WHERE clause stays in the class name and gives "Invalid
            // class"; real WMI honours both.
            int from = queryString.IndexOf(" from ", StringComparison.OrdinalIgnoreCase);
            if (from < 0)
            {
                throw new ManagementException("Invalid query");
            }
            return new ManagementObjectCollection(Wmi.Instances(queryString.Substring(from + 6).Trim()));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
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

        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> values;

        internal ManagementObject(Dictionary<string, object> values)
        {
            this.values = values;
        }

        /// <summary>Binds to one instance by path; only the C: logical disk is known.</summary>
        public ManagementObject(string path)
        {
            // The real ManagementObject accepts any path here and fails only when it first reads
            // from WMI; this stub throws at once for any path but the C: logical disk.
            if (path.Replace(" ", "").ToLowerInvariant() != "win32_logicaldisk.deviceid=\"c:\"")
            {
                throw new ManagementException("Not found");
            }
            // "/" stands for C:, and its file-system id is the volume serial.
            values = new Dictionary<string, object>
            {
                { "VolumeSerialNumber", Wmi.Run("stat", "-f -c %i /").Trim().ToUpperInvariant() }
            };
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(values); }
        }

        public void Dispose()
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                object value;
                if (!values.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found");
                }
                return new PropertyData(value);
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    internal static class Wmi
    {
        internal static List<ManagementObject> Instances(string className)
        {
            var list = new List<ManagementObject>();
            switch (className.ToLowerInvariant())
            {
                case "win32_physicalmemory":
                    // Real WMI gives one instance per memory module with its installed Capacity;
                    // this stub gives a single instance built from MemTotal.
                    long kb = long.Parse(Field(File.ReadAllLines("/proc/meminfo"), "MemTotal").Split(' ')[0]);
                    list.Add(Instance("Capacity", (ulong)kb * 1024));
                    break;
                case "win32_processor":
                    // Arm's /proc/cpuinfo has no model name; lscpu tells it there.
                    string name = Field(File.ReadAllLines("/proc/cpuinfo"), "model name")
                        ?? Field(Run("lscpu", "").Split('\n'), "Model name");
                    list.Add(Instance("Name", name));
                    break;
                case "win32_networkadapterconfiguration":
                    foreach (string dir in Directory.GetDirectories("/sys/class/net").OrderBy(d => d, StringComparer.Ordinal))
                    {
                        // IPEnabled here only means the link's operstate is up, not that TCP/IP is
                        // bound as in WMI, and every interface under /sys/class/net is listed,
                        // loopback included.
                        list.Add(new ManagementObject(new Dictionary<string, object>
                        {
                            { "MacAddress", File.ReadAllText(Path.Combine(dir, "address")).Trim().ToUpperInvariant() },
                            { "IPEnabled", File.ReadAllText(Path.Combine(dir, "operstate")).Trim() == "up" }
                        }));
                    }
                    break;
                default:
                    throw new ManagementException("Invalid class");
            }
            return list;
        }

        private static ManagementObject Instance(string name, object value)
        {
            return new ManagementObject(new Dictionary<string, object> { { name, value } });
        }

        /// <summary>The value after ":" on the first "name: value" line, or null.</summary>
        private static string Field(IEnumerable<string> lines, string name)
        {
            string line = lines.FirstOrDefault(l => l.Split(':')[0].Trim() == name);
            return line == null ? null : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        internal static string Run(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
