using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.NetworkDevices
{
    /// <summary>
    /// Describes the network devices
    /// </summary>
    public interface INetworkDevices
    {
        /// <summary>
        /// Gets or sets the driver provider.
        /// </summary>
        /// <value>
        /// The driver provider.
        /// </value>
        string DriverProvider { get; set; }

        /// <summary>
        /// Gets or sets the driver version.
        /// </summary>
        /// <value>
        /// The driver version.
        /// </value>
        string DriverVersion { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the type of the adapter.
        /// </summary>
        /// <value>
        /// The type of the adapter.
        /// </value>
        string AdapterType { get; set; }

        /// <summary>
        /// Gets or sets the mac address.
        /// </summary>
        /// <value>
        /// The mac address.
        /// </value>
        string MacAddress { get; set; }

        /// <summary>
        /// Gets or sets the connection identifier.
        /// </summary>
        /// <value>
        /// The connection identifier.
        /// </value>
        string ConnectionID { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        string Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected to internet.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected to internet; otherwise, <c>false</c>.
        /// </value>
        string IsConnectedToInternet { get; set; }

        /// <summary>
        /// Gets or sets the type access.
        /// </summary>
        /// <value>
        /// The type access.
        /// </value>
        string TypeAccess { get; set; }

        /// <summary>
        /// Gets or sets the ip.
        /// </summary>
        /// <value>
        /// The ip.
        /// </value>
        string IP { get; set; }

        /// <summary>
        /// Gets or sets the mask.
        /// </summary>
        /// <value>
        /// The mask.
        /// </value>
        string Mask { get; set; }

        /// <summary>
        /// Gets or sets the default gateway.
        /// </summary>
        /// <value>
        /// The default gateway.
        /// </value>
        string DefaultGateway { get; set; }

        /// <summary>
        /// Gets or sets the DNS domain.
        /// </summary>
        /// <value>
        /// The DNS domain.
        /// </value>
        string DNSDomain { get; set; }

        /// <summary>
        /// Gets or sets the type of the network.
        /// </summary>
        /// <value>
        /// The type of the network.
        /// </value>
        string NetworkType { get; set; }

        /// <summary>
        /// Gets or sets the wireless security.
        /// </summary>
        /// <value>
        /// The wireless security.
        /// </value>
        string WirelessSecurity { get; set; }

        /// <summary>
        /// Gets or sets the name of the wireless.
        /// </summary>
        /// <value>
        /// The name of the wireless.
        /// </value>
        string WirelessName { get; set; }

        /// <summary>
        /// Gets or sets the access connection path.
        /// </summary>
        /// <value>
        /// The access connection path.
        /// </value>
        string AccessConnectionPath { get; set; }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        string Speed { get; set; }

        /// <summary>
        /// Gets or sets the DHCP server.
        /// </summary>
        /// <value>
        /// The DHCP server.
        /// </value>
        string DHCPServer { get; set; }

        /// <summary>
        /// Gets or sets the DHCP enabled.
        /// </summary>
        /// <value>
        /// The DHCP enabled.
        /// </value>
        string DHCPEnabled { get; set; }

        /// <summary>
        /// Gets or sets the hardware radio state.
        /// </summary>
        /// <value>
        /// The hardware radio state.
        /// </value>
        bool HardwareRadioState { get; set; }

        /// <summary>
        /// Gets or sets the software radio state.
        /// </summary>
        /// <value>
        /// The software radio state.
        /// </value>
        bool SoftwareRadioState { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show panel].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show panel]; otherwise, <c>false</c>.
        /// </value>
        bool ShowPanel { get; set; }

        /// <summary>
        /// Gets the internet connections.
        /// </summary>
        /// <returns></returns>
        List<INetworkDevices> GetInternetConnections();

        /// <summary>
        /// Gets the bluetooth connections.
        /// </summary>
        /// <returns></returns>
        List<INetworkDevices> GetBluetoothConnections();
    }
}
