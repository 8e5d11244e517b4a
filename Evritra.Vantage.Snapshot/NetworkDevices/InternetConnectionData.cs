/*
 * Builds one record per network adapter that Windows reports, with its addressing, wireless and
 * driver details, and adds wireless interfaces that the adapter query did not produce as wireless
 * records. GetInternetConnections drives everything. For each adapter row it takes the
 * connectivity flag from IsConnectedToInternet, matches a configuration object by MAC address from
 * QueryNetworkAdapterConfiguration, matches a WLAN interface by GUID, looks up a signed driver row
 * by PnP device id, and takes the launch path from GetAccessConnectionPath. Errors are contained
 * per configuration object and per adapter, so one bad row drops or thins only that record.
 */
namespace Evritra.Vantage.Snapshot.NetworkDevices
{
    using Newtonsoft.Json;
    using Evritra.Vantage.Snapshot.Core;
    using Evritra.Vantage.Snapshot.Core.Helper;
    using Evritra.Vantage.Snapshot.Core.Windows;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using Evritra.Vantage.Snapshot.Core.Security;
    using System.IO;

    internal class InternetConnectionData
    {
        private enum NetConnectionStatus
        {
            Disconnected = 0,
            Connecting = 1,
            Connected = 2,
            Disconnecting = 3,
            HardwareNotPresent = 4,
            HardwareDisabled = 5,
            HardwareMalfunction = 6,
            MediaDisconnected = 7,
            Authenticating = 8,
            AuthenticationSucceeded = 9,
            AuthenticationFailed = 10,
            InvalidAddress = 11,
            CredentialsRequired = 12,
        }

        // Path in windows registry to get application Access Connections
        private readonly string _keyWindowsRegistry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Access Connections.exe";

        /// <summary>
        /// DefaultDllImportSearchPaths limits the lookup of wininet.dll to the System32 directory
        /// instead of the usual DLL search order.
        /// </summary>
        [DllImport("wininet.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);

        public List<INetworkDevices> GetInternetConnections()
        {
            List<INetworkDevices> result = new List<INetworkDevices>();
            
            // If WlanClient cannot be created, the exception is swallowed and wClient stays null.
            // Every adapter is then reported as WIRED, and the scan for extra wireless interfaces
            // is skipped.
            WlanClient wClient = null;
            try
            {
                wClient = new WlanClient();
            }
            catch
            {
                // ignored
            }

            bool isConnected = false;
            // The WQL filter keeps adapters whose PnP id does not start with ROOT, and also keeps
            // any adapter that has a GUID. Each row is a dictionary keyed by the listed property
            // names.
            foreach (Dictionary<string, object> item in WmiProvider.CreateWmiInstance("Win32_NetworkAdapter", WmiScope.CIMV2).Query(
                new string[] {"Name", "AdapterType", "MACAddress", "NetConnectionID",
                "NetConnectionStatus", "Speed", "DeviceID", "GUID", "PNPDeviceID"},
                "NOT PNPDeviceID LIKE 'ROOT%' OR GUID IS NOT NULL"))
            {
                // A failure anywhere while building this adapter's record is sent to ErrorHandler,
                // and the adapter is left out of the result.
                try
                {
                    // Braces are stripped so the value compares with Guid.ToString(), which gives
                    // the hyphenated form without braces.
                    string guidDevice = StringHelper.GetValue(item["GUID"]).Replace("{", string.Empty).Replace("}", string.Empty);
                    NetworkDevices resultItem = new NetworkDevices
                    {
                        ShowPanel = true,
                        DeviceName = StringHelper.GetValue(item["Name"]),
                        AdapterType = StringHelper.GetValue(item["AdapterType"]),
                        MacAddress = StringHelper.GetValue(item["MACAddress"]),
                        ConnectionID = StringHelper.GetValue(item["NetConnectionID"]),
                        Status = ((NetConnectionStatus)Convert.ToInt32(item["NetConnectionStatus"])).ToString(),
                        Speed = StringHelper.GetValue(item["Speed"]),
                        DeviceId = StringHelper.GetValue(item["DeviceID"]),
                    };

                    // The wininet call reports connectivity for the whole machine, not for this
                    // adapter. Every record from one scan therefore normally carries the same
                    // IsConnectedToInternet and TypeAccess values.
                    isConnected = IsConnectedToInternet();
                    if (isConnected)
                    {
                        resultItem.ShowPanel = true;
                    }
                    resultItem.IsConnectedToInternet = isConnected.ToString();

                    if (isConnected)
                    {
                        resultItem.TypeAccess = "Internet";
                    }
                    else
                    {
                        resultItem.TypeAccess = "Local";
                    }

                    // The configuration collection is fetched again for each adapter. Only the
                    // first IP-enabled entry whose MAC equals this adapter's MAC is used, and
                    // break ends the search there.
                    foreach (ManagementObject objMO in QueryNetworkAdapterConfiguration())
                    {
                        // A missing ipEnabled value makes the cast throw. The handler logs it and
                        // the loop moves on to the next configuration object.
                        try
                        {
                            if (((bool)objMO["ipEnabled"] == true) && (objMO["MACAddress"] != null))
                            {
                                if (StringHelper.Equals(objMO["MACAddress"].ToString(), resultItem.MacAddress))
                                {
                                    string[] IPAddress = (string[])objMO["IPAddress"];
                                    string[] IPSubnet = (string[])objMO["IPSubnet"];
                                    string[] DefaultIPGateway = (string[])objMO["DefaultIPGateway"];

                                    if (IPAddress != null)
                                    {
                                        // Only the first element of each address array is kept.
                                        // Arrays that are present but empty throw here and land in
                                        // the handler above.
                                        resultItem.IP = IPAddress[0];
                                    }
                                    if (IPSubnet != null)
                                    {
                                        resultItem.Mask = IPSubnet[0];
                                    }
                                    if (DefaultIPGateway != null)
                                    {
                                        resultItem.DefaultGateway = DefaultIPGateway[0];
                                    }

                                    resultItem.DNSDomain = StringHelper.GetValue(objMO["DNSDomain"]);
                                    resultItem.DHCPServer = StringHelper.GetValue(objMO["DHCPServer"]);
                                    resultItem.DHCPEnabled = StringHelper.GetValue(objMO["DHCPEnabled"]);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.GetInstance().Handle(ex);
                        }
                    }

                    string deviceId = StringHelper.GetValue(item["PNPDeviceID"]);
                    resultItem.NetworkType = "WIRED";
                    resultItem.WirelessSecurity = string.Empty;
                    resultItem.WirelessName = string.Empty;

                    // An adapter counts as wireless only when a WLAN interface has the same GUID.
                    // Otherwise it keeps the WIRED defaults set just above.
                    if (wClient != null && wClient.Interfaces.Length > 0)
                    {
                        WlanClient.WlanInterface iface = wClient.Interfaces.FirstOrDefault(i => StringHelper.Equals(i.InterfaceGuid.ToString(), guidDevice));
                        if (iface != null)
                        {
                            resultItem.NetworkType = "WIRELESS";

                            // Security and profile name are read only when an IP was found, so a
                            // wireless adapter with no address keeps empty strings for both.
                            if (!string.IsNullOrEmpty(resultItem.IP))
                            {
                                if (iface.CurrentConnection.WlanSecurityAttributes.SecurityEnabled == true)
                                {
                                    resultItem.WirelessSecurity = "True";
                                }
                                else
                                {
                                    resultItem.WirelessSecurity = "False";
                                }

                                resultItem.WirelessName = iface.CurrentConnection.ProfileName;
                            }

                            // Only the first PHY radio entry decides both radio flags. With no
                            // entries, both flags keep the default false.
                            if (iface.RadioState.PhyRadioState.Length > 0)
                            {
                                WlanClient.WlanInterface.WlanPhyRadioState radioInfo = iface.RadioState.PhyRadioState[0];
                                resultItem.HardwareRadioState = radioInfo.Dot11HardwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                                resultItem.SoftwareRadioState = radioInfo.Dot11SoftwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                            }
                        }
                    }

                    // Query Driver info
                    try
                    {
                        // Backslashes and single quotes are escaped for the WQL string literal.
                        // For example, A\B'C becomes DeviceId = 'A\\B\'C'.
                        string filter = $"DeviceId = '{deviceId.Replace("\\", "\\\\").Replace("'", "\\'")}'";
                        foreach (Dictionary<string, object> itemDriver in WmiProvider.CreateWmiInstance("Win32_PnPSignedDriver", WmiScope.CIMV2).Query(new string[] { "DriverProviderName", "DriverVersion" }, filter))
                        {
                            resultItem.DriverProvider = StringHelper.GetValue(itemDriver["DriverProviderName"]);
                            resultItem.DriverVersion = StringHelper.GetValue(itemDriver["DriverVersion"]);
                            // Only the first matching driver row is used.
                            break;
                        }
                    }
                    catch
                    {
                        resultItem.DriverProvider = string.Empty;
                        resultItem.DriverVersion = string.Empty;
                    }

                    // The registry is read again for every adapter. Each record gets the same
                    // path, or an empty string.
                    resultItem.AccessConnectionPath = GetAccessConnectionPath();
                    result.Add(resultItem);
                }
                catch (Exception ex)
                {
                    ErrorHandler.GetInstance().Handle(ex);
                }
            }

            // The second pass adds wireless interfaces that have no WIRELESS record whose
            // DeviceName equals the interface description. These records are hidden (ShowPanel
            // false) and marked not connected. ToList runs this filter against result as it stands
            // before any of these records are added.
            if (wClient != null)
            {
                // Scan for wireless devices which are disable
                foreach (var iface in wClient.Interfaces.Where(i => !result.Any(r =>
                {
                    if (StringHelper.Equals(r.NetworkType, "WIRELESS"))
                    {
                        if (StringHelper.Equals(r.DeviceName, i.InterfaceDescription))
                        {
                            return true;
                        }
                    }

                    return false;
                })).ToList())
                {
                    bool hardwareRadioState = false;
                    bool softwareRadioState = false;
                    if (iface.RadioState.PhyRadioState.Length > 0)
                    {
                        WlanClient.WlanInterface.WlanPhyRadioState radioInfo = iface.RadioState.PhyRadioState[0];
                        hardwareRadioState = radioInfo.Dot11HardwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                        softwareRadioState = radioInfo.Dot11SoftwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                    }

                    NetworkDevices resultItem = new NetworkDevices
                    {
                        NetworkType = "WIRELESS",
                        ShowPanel = false,
                        IsConnectedToInternet = "False",
                        DeviceName = iface.InterfaceDescription,
                        HardwareRadioState = hardwareRadioState,
                        SoftwareRadioState = softwareRadioState
                    };

                    result.Add(resultItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string when the key or its Path value is absent. For example, Path
        /// "C:\Tools" gives "C:\Tools\Access Connections.exe".
        /// </summary>
        public string GetAccessConnectionPath()
        {
            string result = string.Empty;

            using (Microsoft.Win32.RegistryKey registry = RegistryClass.GetRegistry(_keyWindowsRegistry))
            {
                if (registry?.GetValue("Path") != null)
                {
                    result = System.IO.Path.Combine(registry.GetValue("Path").ToString(), "Access Connections.exe");
                }
            }

            return result;
        }

        public bool IsConnectedToInternet()
        {
            // The connection-flags output is discarded and the reserved argument must be 0. Only
            // the boolean result is used.
            return InternetGetConnectedState(out _, 0);
        }

        /// <summary>
        /// Each call creates a new ManagementClass and a fresh instance query. The caller
        /// enumerates the result once per adapter.
        /// </summary>
        public ManagementObjectCollection QueryNetworkAdapterConfiguration()
        {
            ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
            return objMC.GetInstances();
        }
    }
}
