/*
 * Reads Bluetooth RFCOMM device details from the registry, starting at the LocalMachine key.
 * GetDeviceIds walks the numbered values of the BthEnum service's Enum key and keeps the instance
 * segment of each RFCOMM entry. GetConnections then opens each instance under Enum\BTH\MS_RFCOMM,
 * follows its Driver value into Control\Class, and builds one adapter from the friendly name,
 * driver version and provider. The nested Key type spells out registry paths by chaining
 * properties, each returning a child of the key it is called on.
 */
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.NetworkDevices
{
    /// <summary>
    /// Instances are produced by GetConnections, one per RFCOMM device instance, and hold plain
    /// strings with no link back to the registry.
    /// </summary>
    class BluetoothRfCommAdapter
    {
        /// <summary>
        /// Comes from the device instance key, while DriverVersion and DriverProvider come from the
        /// driver class key that instance points to.
        /// </summary>
        public string FriendlyName { get; set; }
        public string DriverVersion { get; set; }
        public string DriverProvider { get; set; }

        /// <summary>
        /// Get list of bluetooth RFCOMM adapter/connections
        /// </summary>
        public static List<BluetoothRfCommAdapter> GetConnections()
        {
            // The instance IDs drive the loop, so an empty list, as when Count is zero, gives an
            // empty result.
            List<string> keys= GetDeviceIds();
            List<BluetoothRfCommAdapter> bluetoothList = new List<BluetoothRfCommAdapter>();
            foreach(string key in keys)
            {
                var rfComm = Registry.Key.LocalMachine.SYSTEM.CurrentControlSet.Enum.BTH.MS_RFCOMM;
                // Opens MS_RFCOMM\<instance ID>, the key whose FriendlyName and Driver values
                // describe this device.
                var rfCommSubKey = rfComm.NewSubKey(key, rfComm);

                var currentSetControlClass = Registry.Key.LocalMachine.SYSTEM.CurrentControlSet.Control.Class;
                // Driver must be read from the instance key before the class key can be opened,
                // because its string becomes the subkey name below Control\Class.
                var currentSetControlSetClass = rfComm.NewSubKey(rfCommSubKey.Driver, currentSetControlClass);

                bluetoothList.Add(new BluetoothRfCommAdapter
                {
                    FriendlyName = rfCommSubKey.FriendlyName,
                    DriverVersion = currentSetControlSetClass.DriverVersion,
                    DriverProvider = currentSetControlSetClass.ProviderName
                });
            }

            return bluetoothList;
        }

        /// <summary>
        /// Get list of GUID's associated with RFCOMM adapter/connections
        /// </summary>
        private static List<string> GetDeviceIds()
        {
            var currentControlNum = Registry.Key.LocalMachine.SYSTEM.CurrentControlSet.Services.BthEnum.Enum;
            // Count gives how many values named 0, 1, 2 and so on the Enum key holds, and they are
            // read by index up to Count - 1.
            int count =currentControlNum.Count;
            List<string> keys = new List<string>();
            
            for(int i=0;i < count;i++)
            {
                // Each value is a backslash-separated path; for example "X\Y_RFCOMM\Z" splits into
                // three parts.
                var enums = currentControlNum.GetValue<string>(i.ToString()).Split('\\');
                // More than two parts are needed so that index 2 exists. string.Contains is
                // ordinal and case-sensitive, so only an upper-case RFCOMM segment matches. In the
                // example, part 1 matches and "Z" is kept.
                if (enums.Count()>2 && enums[1].Contains("RFCOMM"))
                {
                    keys.Add(enums[2]); //Device instance ID    
                }
                
            }

            return keys;
        }

        /// <summary>
        /// Registry Instance
        /// </summary>
        sealed class Registry : Core.Windows.Registry
        {
            /// <summary>
            /// Control Classes generic instance object
            /// </summary>
            public class Key : GenericKey<Key>
            {
                /// <summary>
                /// SYSTEM
                /// </summary>
                public Key SYSTEM
                {
                    get
                    {
                        // Each getter returns a child Key of this one, so a chain such as
                        // LocalMachine.SYSTEM.CurrentControlSet adds one path segment per step;
                        // the getters cache nothing.
                        return NewSubKey("SYSTEM", this);
                    }
                }

                public Key CurrentControlSet
                {
                    get
                    {
                        return NewSubKey("CurrentControlSet", this);
                    }
                }

                public Key Services
                {
                    get
                    {
                        // Lowercase unlike its siblings; Windows registry key names are
                        // case-insensitive, so the lookup still resolves.
                        return NewSubKey("services", this);
                    }
                }

                public Key Control
                {
                    get
                    {
                        return NewSubKey("Control", this);
                    }
                }

                public Key Class
                {
                    get
                    {
                        return NewSubKey("Class", this);
                    }
                }

                public Key BthEnum
                {
                    get { return NewSubKey("BthEnum", this); }
                }

                public Key Enum
                {
                    get { return NewSubKey("Enum", this); }
                }

                public Key BTH
                {
                    get { return NewSubKey("BTH", this); }
                }

                public Key MS_RFCOMM
                {
                    get { return NewSubKey("MS_RFCOMM", this); }
                }

                /// <summary>
                /// Read as a value named Count on this key itself, not from a subkey; GetDeviceIds
                /// relies on it for the BthEnum Enum key.
                /// </summary>
                public int Count
                {
                    get { return GetValue<int>("Count"); }
                }

                /// <summary>
                /// Friendly Name, Bluetooth RFCOMM management tool's display properties
                /// </summary>
                public string FriendlyName {
                    get
                    {
                        // These string getters read a named value at this key's own path, so they
                        // must be called on the key built for a device instance or a driver class.
                        return GetValue<string>(GetPath(), "FriendlyName");
                    }
                }

                /// <summary>
                /// GUID of control class -> Display properties
                /// </summary>
                public string Driver
                {
                    get
                    {
                        return GetValue<string>(GetPath(), "Driver");
                    }
                }

                /// <summary>
                /// ProviderName property of control class -> Display properties
                /// </summary>
                public string ProviderName
                {
                    get
                    {
                        return GetValue<string>(GetPath(), "ProviderName");
                    }
                }

                /// <summary>
                /// DriverVersion property of control class -> Display properties
                /// </summary>
                public string DriverVersion
                {
                    get
                    {
                        return GetValue<string>(GetPath(), "DriverVersion");
                    }
                }
            }
        }
    }
}
