/*
 * Holds a USB disk record with a name and a volume that starts empty. It also adds a WMI helper
 * that runs a searcher's query and returns the first result, or null when nothing matches.
 */
using System.Management;

namespace WindowsFirewallControl.Usb
{
    public class UsbDisk
    {
            internal UsbDisk(string name)
            {
                Name = name;
                Volume = string.Empty;
            }

            public string Name { get; private set; }
            public string Volume { get; internal set; }
    }

    public static class WmiExtensions //System.Management.ManagementObjectCollection does not provide a User friendly method for IEnumarable<ManagementObject>
    {
        public static ManagementObject First(this ManagementObjectSearcher searcher)
        {
            ManagementObject mo = null;
            foreach (ManagementObject o in searcher.Get())
            {
                mo = o;
                // Leaving after the first item means the rest of the result set is never read.
                break;
            }

            return mo;
        }
    }
}
