/*
 * Reports the machine's Ethernet and Wi-Fi adapters and their IPv4 state. GetList builds one
 * Parameters entry for each such adapter that has an IPv4 address. CheckEthernetAvailability looks
 * an adapter up by name in that list. CheckAdapterState scans the interfaces directly for one
 * holding a given IPv4 address.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace dravevo
{
    public static class NetworkAdapters
    {
        // Returns the Ethernet and WiFi network interfaces with an IPv4 address
        public static List<Parameters> GetList()
        {
            List<Parameters> nic_Up = new List<Parameters>();
            
            List<string> networkName = new List<string>();
            networkName.Add(System.Environment.NewLine);

            NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
            if (nets.Length != 0)
            {
                // Walks the array backwards, so the list comes out in the reverse of
                // GetAllNetworkInterfaces order.
                for (int i = nets.Length - 1; i >= 0; i--)
                {
                    NetworkInterface n = (NetworkInterface)nets[i];
                    if (n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        // An adapter with no IPv4 address gets no entry at all, even when it is
                        // down.
                        foreach (UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // An adapter that is not up keeps its name and status but gets
                                // empty Ip and Mask values.
                                if (n.OperationalStatus.ToString() == "Up")
                                    nic_Up.Add(new Parameters { Name = n.Name, NetworkInterfaceType = n.NetworkInterfaceType, Description = n.Description, Ip = ip.Address.ToString(), Mask = ip.IPv4Mask.ToString(), isUp = n.OperationalStatus });
                                else
                                    nic_Up.Add(new Parameters { Name = n.Name, NetworkInterfaceType = n.NetworkInterfaceType, Description = n.Description, Ip = "", Mask = "", isUp = n.OperationalStatus });
                                // Only the first IPv4 address of each adapter is recorded.
                                break;
                            }
                        }
                    }
                }
            }


            return nic_Up;
        }
        /// <summary>
        /// Returns true only when an adapter whose name matches exactly, case included, is listed
        /// and up. An unknown name or a down adapter gives false.
        /// </summary>
        public static bool CheckEthernetAvailability(string ethAdapter)
        {
            bool ethDown = false;

            List<Parameters> networkAdapterList = new List<Parameters>();

            networkAdapterList = GetList();
            foreach (var item in networkAdapterList)
            {
                if (item.Name == ethAdapter)
                {
                    if (item.isUp.ToString() == "Up")
                        ethDown = true;
                    break;
                }
            }
            if (!ethDown)
            {
                return false;
            }

            return true;

        }
        /// <summary>
        /// isUp holds the full OperationalStatus value, not a bool.
        /// </summary>
        public struct Parameters
        {
            public string Name;
            public string Description;
            public string Ip;
            public string Mask;
            public OperationalStatus isUp;
            public NetworkInterfaceType NetworkInterfaceType;
        }
        /// <summary>
        /// Returns true only when an Ethernet or Wi-Fi adapter holds exactly adapterIP and is up.
        /// </summary>
        public static bool CheckAdapterState(string adapterIP, out string adapter)
        {
            adapter = "";
            NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
            if (nets.Length != 0)
            {
                for (int i = nets.Length - 1; i >= 0; i--)
                {
                    NetworkInterface n = (NetworkInterface)nets[i];
                    // Overwritten on every pass. On a match it names the matching adapter;
                    // otherwise it names the interface at index 0, or stays empty when there are
                    // no interfaces.
                    adapter = n.Name + "/" + n.Description;
                    if (n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (adapterIP.ToString() == ip.Address.ToString())
                                {
                                    if (n.OperationalStatus.ToString() == "Up")
                                        return true;
                                    else
                                        return false;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

    }
}
