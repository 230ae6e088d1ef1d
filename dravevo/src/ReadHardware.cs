/*
 * Reads hardware identifiers through WMI queries: the BIOS serial number, the processor ID, a
 * motherboard device ID and a USB controller device ID. Each method keeps only the first result
 * row and returns an empty string when the query yields nothing or fails. The first three show a
 * message box on failure, while the last fails silently.
 */
using System;
using System.Management;
using System.Windows;

namespace dravevo
{
    public class ReadHardware
    {
        public string gdn()
        {
            string dn = "";
            try
            {
                ManagementObjectSearcher driveQuery = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                driveQuery.Dispose();
                ManagementObjectSearcher wmi = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                // The TimeSpan arguments are hours, minutes and seconds: 1 h 1 min 5 s.
                wmi.Options.Timeout = new TimeSpan(1, 1, 5);
                ManagementObjectCollection searchResults = wmi.Get();
                foreach (ManagementObject wmiObj in searchResults)
                {
                    // A missing SerialNumber value throws here, which leads to the message box and
                    // an empty result.
                    dn = wmiObj["SerialNumber"].ToString();
                    break;
                }
            }
            catch (Exception e)
            {
                // The WPF message box blocks the calling thread until it is dismissed.
                MessageBox.Show("gdn " + e.Message + " Restart computer!");
            }
            return dn;
        }
        public string gpn()
        {
            string pn = "";
            try
            {
                ManagementObjectSearcher cpuInfoQuery = new ManagementObjectSearcher("SELECT ProcessorID FROM Win32_Processor");
                ManagementObjectCollection searchResults = cpuInfoQuery.Get();
                foreach (ManagementObject cpuInfo in searchResults)
                {
                    pn = cpuInfo["ProcessorID"].ToString();
                    break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("gpn " + e.Message + " Restart computer!");
            }
            return pn;
        }
        public string gmn()
        {
            string mn = "";
            try
            {
                ManagementObjectSearcher baseInfoQuery = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_MotherboardDevice");
                ManagementObjectCollection searchResults = baseInfoQuery.Get();
                foreach (ManagementObject wmiObj in searchResults)
                {
                    mn = wmiObj["DeviceID"].ToString();
                    break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("gmn " + e.Message + " Restart computer!");
            }
            return mn;
        }
        public string gun()
        {
            string un = "";
            try
            {
                ManagementObjectSearcher wmiQuery = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_USBController");
                ManagementObjectCollection searchResults = wmiQuery.Get();
                foreach (ManagementObject wmiObj in searchResults)
                {
                    // The caller gets the ID followed by Environment.NewLine.
                    un = wmiObj["DeviceID"].ToString() + Environment.NewLine;
                    break;
                }
            }
            catch
            {
            }
            return un;
        }
    }
}
