/*
 * Reads hardware identifiers through WMI: the BIOS serial becomes the machine identity that both
 * vault classes encrypt, and GetMACAddress returns one adapter address.
 */
using System;
using System.Management;

namespace LanroVio
{
    public class MachineIdentity
    {
        public string GetSerialNumberFromWin32_BIOS()
        {
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_Processor");
            string idd = "";
            mos.Query = new ObjectQuery("select * from Win32_BIOS");
            // Serial numbers of all returned BIOS instances are concatenated with no separator;
            // with no instances the result is an empty string.
            foreach (ManagementObject MO in mos.Get())
            {
                idd += MO.GetPropertyValue("SerialNumber").ToString();

            }
            return idd;
        }
        public string GetMACAddress()
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher("Win32_NetworkAdapterConfiguration");

            ManagementObjectCollection queryCollection = query.Get();

            string mac = String.Empty;

            foreach (ManagementObject mo in queryCollection)
            {
                // Only the first non-null MacAddress is kept, so adapters without one are skipped;
                // for example 00:1A:2B:3C:4D:5E becomes 001A2B3C4D5E.
                if(mac==String.Empty)
                    mac = mo["MacAddress"]?.ToString() ?? String.Empty;
                mo.Dispose();
            }
            mac = mac.Replace(":", "");
            return mac;
        }

    }
}
