// Stand-in for System.Management (WMI), a Windows service that can't be had here: only the
// members that EncryptionHelper calls. It answers Win32_Processor, Win32_BIOS and
// Win32_DiskDrive with this machine's values as Linux exposes them (/proc/cpuinfo,
// /sys/class/dmi/id/, /sys/block/*/device/), and null for a property that Linux doesn't expose.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            if (path == "Win32_Processor")
            {
                string maxFrequency = read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq");
                foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Dictionary<string, string> cpuinfo = new Dictionary<string, string>();
                    foreach (string line in block.Split('\n'))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                        {
                            cpuinfo[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                    }
                    ManagementObject processor = new ManagementObject();
                    processor.properties["Name"] = find(cpuinfo, "model name");
                    processor.properties["Manufacturer"] = find(cpuinfo, "vendor_id") ?? find(cpuinfo, "CPU implementer");
                    processor.properties["MaxClockSpeed"] = maxFrequency != null
                        ? (long.Parse(maxFrequency) / 1000).ToString()
                        : find(cpuinfo, "cpu MHz")?.Split('.')[0];
                    instances.Add(processor);
                }
            }
            else if (path == "Win32_BIOS")
            {
                ManagementObject bios = new ManagementObject();
                bios.properties["Manufacturer"] = read("/sys/class/dmi/id/bios_vendor");
                bios.properties["SMBIOSBIOSVersion"] = read("/sys/class/dmi/id/bios_version");
                bios.properties["SerialNumber"] = read("/sys/class/dmi/id/product_serial");
                bios.properties["ReleaseDate"] = read("/sys/class/dmi/id/bios_date");
                bios.properties["Version"] = read("/sys/class/dmi/id/bios_release");
                instances.Add(bios);
            }
            else if (path == "Win32_DiskDrive")
            {
                string[] blockDevices = Directory.GetDirectories("/sys/block");
                Array.Sort(blockDevices, StringComparer.Ordinal);
                foreach (string blockDevice in blockDevices)
                {
                    string device = Path.Combine(blockDevice, "device");
                    if (Directory.Exists(device))
                    {
                        ManagementObject disk = new ManagementObject();
                        disk.properties["Model"] = read(Path.Combine(device, "model"));
                        disk.properties["Manufacturer"] = read(Path.Combine(device, "vendor"));
                        instances.Add(disk);
                    }
                }
            }
            // Any class other than the three handled above gives an empty collection here, whereas
            // WMI throws a ManagementException for an invalid class.
            return new ManagementObjectCollection(instances);
        }

        private static string find(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        private static string read(string file)
        {
            try
            {
                return File.ReadAllText(file).Trim();
            }
            catch (Exception)
            {
                // missing, or readable by root only
                return null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Every value here is a string or null, and a property name that was never set gives null;
        /// System.Management instead returns typed values, such as a UInt32 for MaxClockSpeed, and
        /// throws a ManagementException for an unknown property.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                string value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }
}
