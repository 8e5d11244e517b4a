using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;

namespace Evritra.Vantage.Snapshot.NetworkDevices
{
    /// <summary>
    /// Network devices loader implementation using Windows Management Instrument
    /// </summary>
    class Loader : ILoader
    {
        public const string SnapshotNetworkName = "Snapshot_Networkcard_Name";
        public const string SnapshotNetworkDriverProvider = "Snapshot_Networkcard_DriverProvider";
        public const string SnapshotNetworkDriverVersion = "Snapshot_Networkcard_DriverVersion";
        public const string SnapshotNetworkMacAddress = "SystemInfoNetworkMACAddress";
        public const string SnapshotNetworkAdapterConnected = "SystemInfoNetworkAdapterConnected";
        public const string NetworkTypeName = "SystemInfoNetworkCard";

        private readonly INetworkDevices _networkDevices;

        /// <summary>
        /// Network devices loader
        /// </summary>
        public Loader()
        {
            // Network devices 
            _networkDevices = new NetworkDevices();
        }

        /// <summary>
        /// Allows a different INetworkDevices source to be supplied.
        /// </summary>
        public Loader(INetworkDevices networkDevice)
        {
            _networkDevices = networkDevice;
        }

        /// <summary>
        /// See <see cref="ILoader.LoadInformation"/>
        /// </summary>
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            List<INetworkDevices> networkDeviceLst = null; //network device object
            List<INetworkDevices> bluetoothList = null; //bluetooth device object
            var returnCode = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            bool isSuccessful = true;
            if (snapshotDevicesInfo == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ; //Do not continue if list of snapshot devices are null
            }

            // Any exception from the two queries, including a null network list reaching the
            // filter, skips the whole update and marks the load as failed.
            try
            {
                //Get connections
                networkDeviceLst = _networkDevices.GetInternetConnections();

                //Get Bluetooth connections
                bluetoothList = _networkDevices.GetBluetoothConnections();

                //Filter out any devices without driver information from Network devices
                networkDeviceLst = networkDeviceLst.Where(d => !string.IsNullOrEmpty(d.DeviceName) &&
                                    !string.IsNullOrEmpty(d.DriverProvider) && !string.IsNullOrEmpty(d.DriverVersion)).ToList();

                //Append bluetooth connections to Network devices list
                if (bluetoothList != null && bluetoothList.Count > 0)
                {
                    // Bluetooth entries are appended after the driver filter, so they are kept
                    // even without driver data.
                    networkDeviceLst.AddRange(bluetoothList);
                }

                // Every entry is cleared first, so entries whose adapter is not reported in this
                // run do not keep current values from an earlier run.
                snapshotDevicesInfo.ForEach(d => d.ClearCurrentValues());
                foreach (INetworkDevices adapter in networkDeviceLst)
                {
                    try
                    {
                        SnapshotDeviceInfo sdi = null;

                        //The adapter will be stored under the same key as the device name, so the device name will be uniq
                        sdi = snapshotDevicesInfo.FirstOrDefault(d => StringHelper.Equals(d.DeviceId, adapter.DeviceName));
                        // The match ignores DeviceTypeName. Two adapters with the same name
                        // resolve to one entry, and the later one overwrites the earlier's values.
                        if (sdi == null)
                        {
                            sdi = new SnapshotDeviceInfo
                            {
                                DeviceId = adapter.DeviceName,
                                DeviceTypeName = NetworkTypeName
                            };
                            snapshotDevicesInfo.Add(sdi);
                        }
                        else
                        {
                            sdi.ClearCurrentValues();
                        }

                        sdi.SetPropertyValue(SnapshotNetworkName, adapter.DeviceName, isInitFile);
                        sdi.SetPropertyValue(SnapshotNetworkDriverProvider, adapter.DriverProvider, isInitFile);
                        sdi.SetPropertyValue(SnapshotNetworkDriverVersion, adapter.DriverVersion, isInitFile);
                        sdi.SetPropertyValue(SnapshotNetworkMacAddress, adapter.MacAddress, isInitFile);
                        sdi.SetPropertyValue(SnapshotNetworkAdapterConnected, adapter.AdapterType, isInitFile);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.GetInstance().Handle(e);
                        // A failure on one adapter is recorded, and the loop continues with the
                        // rest.
                        isSuccessful = false;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);
                isSuccessful = false;
            }

            //Do not do unnecessary deletions, just modify the result state
            if (snapshotDevicesInfo != null && snapshotDevicesInfo.Count > 0)
            {
                // The list is never null at this point. A non-empty list returns INVALID_DATA if
                // anything failed, otherwise SUCCESS. An empty list always returns UNABLE_TO_READ.
                if (isSuccessful == false)
                {
                    returnCode = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
                }
            }
            else
            {
                returnCode = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            return returnCode;
        }

        /// <summary>
        /// Net status for connection
        /// </summary>
        public enum NetConnectionStatus
        {
            /// <summary>
            /// Disconnected
            /// </summary>
            Disconnected,

            /// <summary>
            /// Connecting
            /// </summary>
            Connecting,

            /// <summary>
            /// Connected
            /// </summary>
            Connected,

            /// <summary>
            /// Disconnecting
            /// </summary>
            Disconnecting,

            /// <summary>
            /// Hardware not present
            /// </summary>
            HardwareNotPresent,

            /// <summary>
            /// Hardware disabled
            /// </summary>
            HardwareDisabled,

            /// <summary>
            /// Hardware malfunction
            /// </summary>
            HardwareMalfunction,

            /// <summary>
            /// Media disconnected
            /// </summary>
            MediaDisconnected,

            /// <summary>
            /// Authenticating
            /// </summary>
            Authenticating,

            /// <summary>
            /// Authentication succeeded
            /// </summary>
            AuthenticationSucceeded,

            /// <summary>
            /// Authentication failed
            /// </summary>
            AuthenticationFailed,

            /// <summary>
            /// Invalid address
            /// </summary>
            InvalidAddress,

            /// <summary>
            /// Credentials required
            /// </summary>
            CredentialsRequired
        }

    }
}
