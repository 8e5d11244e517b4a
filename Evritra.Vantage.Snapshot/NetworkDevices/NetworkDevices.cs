namespace Evritra.Vantage.Snapshot.NetworkDevices
{
    using Evritra.Vantage.Snapshot.Core;
    using Evritra.VantageService.Utilities;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Network Devices class
    /// </summary>
    internal class NetworkDevices : INetworkDevices
    {
        /// <summary>
        /// Code returned by calling GetInternetConnections()
        /// </summary>
        [Flags]
        public enum InternetConnectionCodeEnum : uint
        {
            /// <summary>
            /// The code when there is no error
            /// </summary>
            SUCCESS = 0,

            /// <summary>
            /// The code when there is an error in the process
            /// </summary>
            DISABLED_BY_ADMINISTRATOR = 1 << 30,

            /// <summary>
            /// The code when there is an error in the process
            /// </summary>
            INVALID = 1u << 31
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkDevices"/> class.
        /// </summary>
        public NetworkDevices()
        {
            // Every entry starts out INVALID. GetReturnCode clears that flag only when the entry
            // has both a NetworkType and a DeviceName.
            ReturnCode = InternetConnectionCodeEnum.INVALID;
        }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the type of the adapter.
        /// </summary>
        /// <value>
        /// The type of the adapter.
        /// </value>
        public string AdapterType { get; set; }

        /// <summary>
        /// Gets or sets the mac address.
        /// </summary>
        /// <value>
        /// The mac address.
        /// </value>
        public string MacAddress { get; set; }

        /// <summary>
        /// Gets or sets the connection identifier.
        /// </summary>
        /// <value>
        /// The connection identifier.
        /// </value>
        public string ConnectionID { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the is connected to internet.
        /// </summary>
        /// <value>
        /// The is connected to internet.
        /// </value>
        public string IsConnectedToInternet { get; set; }

        /// <summary>
        /// Gets or sets the type access.
        /// </summary>
        /// <value>
        /// The type access.
        /// </value>
        public string TypeAccess { get; set; }

        /// <summary>
        /// Gets or sets the ip.
        /// </summary>
        /// <value>
        /// The ip.
        /// </value>
        public string IP { get; set; }

        /// <summary>
        /// Gets or sets the mask.
        /// </summary>
        /// <value>
        /// The mask.
        /// </value>
        public string Mask { get; set; }

        /// <summary>
        /// Gets or sets the default gateway.
        /// </summary>
        /// <value>
        /// The default gateway.
        /// </value>
        public string DefaultGateway { get; set; }

        /// <summary>
        /// Gets or sets the DNS domain.
        /// </summary>
        /// <value>
        /// The DNS domain.
        /// </value>
        public string DNSDomain { get; set; }

        /// <summary>
        /// Gets or sets the type of the network card.
        /// Example: WIRED or WIRELESS.
        /// </summary>
        /// <value>
        /// The type network card.
        /// </value>
        public string NetworkType { get; set; }

        /// <summary>
        /// Gets or sets the wireless security.
        /// </summary>
        /// <value>
        /// The wireless security.
        /// </value>
        public string WirelessSecurity { get; set; }

        /// <summary>
        /// Gets or sets the name of the wireless.
        /// </summary>
        /// <value>
        /// The name of the wireless.
        /// </value>
        public string WirelessName { get; set; }

        /// <summary>
        /// Gets or sets the access connection path.
        /// </summary>
        /// <value>
        /// The access connection path.
        /// </value>
        public string AccessConnectionPath { get; set; }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        public string Speed { get; set; }

        /// <summary>
        /// Gets or sets the DHCP server.
        /// </summary>
        /// <value>
        /// The DHCP server.
        /// </value>
        public string DHCPServer { get; set; }

        /// <summary>
        /// Gets or sets the DHCP enabled.
        /// </summary>
        /// <value>
        /// The DHCP enabled.
        /// </value>
        public string DHCPEnabled { get; set; }

        /// <summary>
        /// Driver Provider
        /// </summary>
        public string DriverProvider { get; set; }

        /// <summary>
        /// Driver Version
        /// </summary>
        public string DriverVersion { get; set; }

        /// <summary>
        /// Gets or sets the wireless radio state.
        /// </summary>
        /// <value>
        /// The wireless radio state.
        /// </value>
        public bool HardwareRadioState { get; set; }

        /// <summary>
        /// Gets or sets the software radio state.
        /// </summary>
        /// <value>
        /// The software radio state.
        /// </value>
        public bool SoftwareRadioState { get; set; }

        /// <summary>
        /// Gets or sets the show panel.
        /// </summary>
        /// <value>
        /// The show panel.
        /// </value>
        public bool ShowPanel { get; set; }

        /// <summary>
        /// Gets or sets the return code.
        /// </summary>
        /// <value>
        /// The return code.
        /// </value>
        public InternetConnectionCodeEnum ReturnCode { get; set; }

        /// <summary>
        /// Loads the network devices.
        /// </summary>
        /// <returns>Code returned</returns>
        public virtual List<INetworkDevices> GetInternetConnections()
        {
            List<INetworkDevices> connList;
            {
                InternetConnectionData internetConn = new InternetConnectionData();
                connList = internetConn.GetInternetConnections();

                // When no connection is found, one placeholder entry is added so callers always
                // receive at least one item. It reports Disconnected together with the live
                // internet check and access path.
                if (connList.Count == 0)
                {
                    // NetworkType and DeviceName are left empty here, so GetReturnCode keeps this
                    // placeholder flagged INVALID.
                    NetworkDevices item = new NetworkDevices
                    {
                        DeviceName = string.Empty,
                        AdapterType = string.Empty,
                        MacAddress = string.Empty,
                        ConnectionID = string.Empty,
                        Status = Loader.NetConnectionStatus.Disconnected.ToString(),
                        IsConnectedToInternet = internetConn.IsConnectedToInternet().ToString(),
                        TypeAccess = string.Empty,
                        IP = string.Empty,
                        Mask = string.Empty,
                        DefaultGateway = string.Empty,
                        DNSDomain = string.Empty,
                        NetworkType = string.Empty,
                        WirelessSecurity = string.Empty,
                        WirelessName = string.Empty,
                        AccessConnectionPath = internetConn.GetAccessConnectionPath(),
                        Speed = string.Empty,
                        DHCPServer = string.Empty,
                        DHCPEnabled = string.Empty,
                        DriverProvider = string.Empty,
                        DriverVersion = string.Empty,
                    };

                    connList.Add(item);
                }

                // This runs after the placeholder is added, so every returned entry, the
                // placeholder included, has been checked.
                GetReturnCode(connList);
            }

            return connList;
        }

        /// <summary>
        /// Retrieves Rf_Comm connections
        /// </summary>
        /// <returns></returns>
        public virtual List<INetworkDevices> GetBluetoothConnections()
        {
            // The list is created outside the try so that a failure midway returns the adapters
            // gathered so far. The method never returns null.
            List<INetworkDevices> connList = new List<INetworkDevices>();
            try
            {
                // Only the friendly name and driver details come from each RfComm adapter. All
                // other text fields are set to empty rather than null.
                foreach (BluetoothRfCommAdapter bluetoothAdapter in BluetoothRfCommAdapter.GetConnections())
                {
                    // GetReturnCode is not applied to these entries, so their ReturnCode stays
                    // INVALID.
                    var resultItem = new NetworkDevices
                    {
                        DeviceName = bluetoothAdapter.FriendlyName,
                        DriverProvider = bluetoothAdapter.DriverProvider,
                        DriverVersion = bluetoothAdapter.DriverVersion,
                        AdapterType = string.Empty,
                        MacAddress = string.Empty,
                        ConnectionID = string.Empty,
                        Status = string.Empty,
                        IsConnectedToInternet = string.Empty,
                        TypeAccess = string.Empty,
                        IP = string.Empty,
                        Mask = string.Empty,
                        DefaultGateway = string.Empty,
                        DNSDomain = string.Empty,
                        NetworkType = string.Empty,
                        WirelessSecurity = string.Empty,
                        WirelessName = string.Empty,
                        AccessConnectionPath = string.Empty,
                        Speed = string.Empty,
                        DHCPServer = string.Empty,
                        DHCPEnabled = string.Empty
                    };

                    connList.Add(resultItem);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning and not rethrown, so callers cannot tell an
                // error from having no adapters.
                LogUtil.Logger.Warn("It was not possible to retrieve RfComm network card: " + ex.Message);
            }

            return connList;
        }

        /// <summary>
        /// Clears the invalid flag of every connection that has a network type and a device name.
        /// </summary>
        /// <param name="connList">List of connection</param>
        private void GetReturnCode(List<INetworkDevices> connList)
        {
            // Each element is cast to NetworkDevices. Any other INetworkDevices implementation in
            // the list throws InvalidCastException.
            foreach (NetworkDevices item in connList)
            {
                if (!string.IsNullOrEmpty(item.NetworkType) && !string.IsNullOrEmpty(item.DeviceName))
                {
                    // Only the INVALID bit is removed and other flags are kept. INVALID alone
                    // (0x80000000) becomes SUCCESS (0). INVALID | DISABLED_BY_ADMINISTRATOR
                    // (0xC0000000) becomes DISABLED_BY_ADMINISTRATOR (0x40000000).
                    item.ReturnCode = item.ReturnCode & ~InternetConnectionCodeEnum.INVALID;
                }
            }
        }
    }
}
