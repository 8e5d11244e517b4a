/*
 * Builds the list of connected monitors, keyed by upper-case Plug and Play device ID, from two
 * sources. LoadDisplaysWMIInformation runs first and creates one entry per WmiMonitorID instance.
 * It fills in name, serial, signal type, preferred mode and driver through further WMI queries.
 * UpdateDisplaysWithWin32ApiInfo then walks the display adapters, reads each attached adapter's
 * current mode, and writes it into the entry whose key matches the converted device interface
 * path, so it only updates monitors WMI already found. Failures in either pass are logged and
 * handed to ErrorHandler, and whatever was collected up to then is returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.Vantage.Snapshot.Core.SystemInfo.Display
{
    /// <summary>
    /// Uses WMI and the Windows API to enumerate the monitors and show extended properties.
    /// </summary>
    public class Win32DisplayInformation : DisplayInformation
    {
        /// <summary>
        /// Passed as the mode number to EnumDisplaySettings to read the mode currently in use
        /// instead of a numbered entry from the mode list.
        /// </summary>
        private static readonly uint ENUMCURRENTSETTINGS = 0xFFFFFFFF;
        /// <summary>
        /// Makes EnumDisplayDevices fill DeviceID with the device interface path that
        /// ConvertToWMIInterfaceName expects.
        /// </summary>
        private static readonly uint EDDGETDEVICEINTERFACENAME = 0x00000001;
        /// <summary>
        /// Character counts of the fixed native name buffers; they set the marshalled struct sizes
        /// and must match the native definitions.
        /// </summary>
        private const int CCHDEVICENAME = 32;
        private const int CCHFORMNAME = 32;

        /// <summary>
        /// Marshalled by position, so field order and sizes must mirror the native ANSI DEVMODE
        /// exactly, or every later field such as DmPelsWidth would be read from the wrong offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string DmDeviceName;
            public short DmSpecVersion;
            public short DmDriverVersion;
            public short DmSize;
            public short DmDriverExtra;
            public int DmFields;
            public int DmPositionX;
            public int DmPositionY;
            public ScreenOrientation DmDisplayOrientation;
            public int DmDisplayFixedOutput;
            public short DmColor;
            public short DmDuplex;
            public short DmYResolution;
            public short DmTTOption;
            public short DmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string DmFormName;
            public short DmLogPixels;
            public int DmBitsPerPel;
            public int DmPelsWidth;
            public int DmPelsHeight;
            public int DmDisplayFlags;
            public int DmDisplayFrequency;
            public int DmICMMethod;
            public int DmICMIntent;
            public int DmMediaType;
            public int DmDitherType;
            public int DmReserved1;
            public int DmReserved2;
            public int DmPanningWidth;
            public int DmPanningHeight;
        }

        /// <summary>
        /// Cb must hold the marshalled size before every EnumDisplayDevices call, which is why it
        /// is reset before the second call in the update loop.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DISPLAY_DEVICE
        {
            [MarshalAs(UnmanagedType.U4)]
            public int Cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            [MarshalAs(UnmanagedType.U4)]
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        //Device orientation;
        //https://docs.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-devmodea
        public enum ScreenOrientation
        {
            /// <summary>
            /// The values match the native orientation codes read into DmDisplayOrientation.
            /// </summary>
            Angle0 = 0,
            Angle90 = 1,
            Angle180 = 2,
            Angle270 = 3
        }

        /// <summary>
        /// Only AttachedToDesktop is tested in this class.
        /// </summary>
        [Flags()]
        public enum DisplayDeviceStateFlags : int
        {
            /// <summary>The device is part of the desktop.</summary>
            AttachedToDesktop = 0x1,
            MultiDriver = 0x2,
            /// <summary>The primary desktop is on the device.</summary>
            PrimaryDevice = 0x4,
            /// <summary>Represents a pseudo device used to mirror application drawing for remoting or other purposes.</summary>
            MirroringDriver = 0x8,
            /// <summary>The device is VGA compatible.</summary>
            VGACompatible = 0x10,
            /// <summary>The device is removable; it cannot be the primary display.</summary>
            Removable = 0x20,
            /// <summary>The device has more display modes than its output devices support.</summary>
            ModesPruned = 0x8000000,
            Remote = 0x4000000,
            Disconnect = 0x2000000
        }

        /// <summary>
        /// Protected, so instances come from LoadDisplays; a null instance name is stored as an
        /// empty string.
        /// </summary>
        protected Win32DisplayInformation(string instanceName)
        {
            InstanceName = instanceName ?? string.Empty;
        }

        /// <summary>
        /// The WMI pass must run first because the Win32 pass only updates existing entries; both
        /// passes fill the same dictionary instance.
        /// </summary>
        public static Dictionary<string, DisplayInformation> LoadDisplays()
        {
            var monitors = new Dictionary<string, DisplayInformation>();
            LoadDisplaysWMIInformation(ref monitors);
            UpdateDisplaysWithWin32ApiInfo(ref monitors);
            
            return monitors;
        }

        /// <summary>
        /// Returns true when pnpId is not yet a key; the Count check only skips the lookup on an
        /// empty dictionary.
        /// </summary>
        protected static bool IsNewMonitor(Dictionary<string, DisplayInformation> monitors, string pnpId)
        {
            bool result = true;

            if (monitors.Count > 0 && monitors.ContainsKey(pnpId))
            {
                result = false;
            }

            return result;
        }

        private static void LoadDisplaysWMIInformation(ref Dictionary<string, DisplayInformation> monitors)
        {
            try
            {
                IWmi wmiMonitorID = WmiProvider.CreateWmiInstance("WmiMonitorID", WmiScope.WMI);
                foreach (Dictionary<string, object> wmiResult in wmiMonitorID.Query(new string[] { "InstanceName", "SerialNumberID" }, string.Empty))
                {
                    string instanceName = wmiResult["InstanceName"]?.ToString() ?? string.Empty;
                    // Drops the last two characters of the instance name, so
                    // DISPLAY\ABC0001\1&2&3_0 becomes DISPLAY\ABC0001\1&2&3. Upper-casing lets it
                    // match the keys built by the Win32 pass, and names of two characters or fewer
                    // give an empty ID.
                    string pnpId = instanceName != null && instanceName.Length > 2 ? instanceName.Substring(0, instanceName.Length - 2).ToUpper() : string.Empty;
                    string serialNumber = StringHelper.FromUshortArray(wmiResult["SerialNumberID"] as ushort[]);

                    // A later instance with the same ID, including a second empty ID, is logged
                    // and skipped rather than replacing the first.
                    if (IsNewMonitor(monitors, pnpId))
                    {
                        var display = new Win32DisplayInformation(instanceName);
                        display.Id = pnpId;
                        display.Serial = serialNumber;
                        // GetMonitorName and GetSignalType catch nothing, so a WMI error there
                        // ends the whole loop in the catch below; monitors added earlier stay in
                        // the dictionary.
                        display.Name = GetMonitorName(display.Id);
                        display.SignalType = GetSignalType(display.InstanceName);
                        display.PreferredMode = GetPreferredMode(display.InstanceName);
                        display.Driver = GetDriver(display.Id);
                        monitors.Add(display.Id, display);
                    }
                    else
                    {
                        LogUtil.Logger.Warn("Monitor with id '" + pnpId + "' already exists in dictionary");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("An error occured when listing monitors.");
                ErrorHandler.GetInstance().Handle(ex);
            }
        }

        private static void UpdateDisplaysWithWin32ApiInfo(ref Dictionary<string, DisplayInformation> monitors)
        {
            // A single DISPLAY_DEVICE is reused for adapters and monitors, so Cb is set here and
            // again before the monitor query.
            DISPLAY_DEVICE displayDevice = new DISPLAY_DEVICE();
            displayDevice.Cb = Marshal.SizeOf(displayDevice);
            try
            {
                //Enumerate the available displays in the system;
                for (uint displayDeviceId = 0; EnumDisplayDevices(null, displayDeviceId, ref displayDevice, 0); displayDeviceId++)
                {
                    if ((displayDevice.StateFlags & DisplayDeviceStateFlags.AttachedToDesktop) != 0)
                    {//Has the device been shared the desktop?;
                        DEVMODE deviceMode = new DEVMODE();
                        // Tells the native call how large the DEVMODE buffer is.
                        deviceMode.DmSize = (short)Marshal.SizeOf(deviceMode);
                        if (EnumDisplaySettings(displayDevice.DeviceName, ENUMCURRENTSETTINGS, ref deviceMode))
                        {//enum pixel size,refresh rate and so on;
                            int width = deviceMode.DmPelsWidth;
                            int height = deviceMode.DmPelsHeight;
                            int bitsPerPixel = deviceMode.DmBitsPerPel;
                            int ratesPerSecond = deviceMode.DmDisplayFrequency;

                            // The monitor query below overwrites displayDevice with monitor 0 of
                            // this adapter. The next loop pass overwrites it again with the next
                            // adapter, so only the first monitor of each adapter ever gets a mode.
                            displayDevice.Cb = Marshal.SizeOf(displayDevice);
                            if (EnumDisplayDevices(displayDevice.DeviceName, 0, ref displayDevice, EDDGETDEVICEINTERFACENAME))
                            {
                                string wmiInterfaceName = ConvertToWMIInterfaceName(displayDevice.DeviceID).ToUpper();
                                if (monitors.ContainsKey(wmiInterfaceName))
                                {
                                    // Produces text such as 1920 x 1080 (32-bit) (60Hz).
                                    string sMode = width.ToString() + " x " + height.ToString() + " (" + bitsPerPixel.ToString() + "-bit) (" + ratesPerSecond.ToString() + "Hz)";
                                    monitors[wmiInterfaceName].Mode = sMode;
                                }
                                else
                                {
                                    // Logged when an attached monitor has no WMI entry, for
                                    // example when the converted path differs from the key derived
                                    // from the WMI instance name.
                                    LogUtil.Logger.Warn("Monitor with id '" + wmiInterfaceName + "' was not loaded by the WMI interface");
                                }
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Warn("Unable to load properties of monitor " + displayDevice.DeviceName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("An error occurred when loading display info from windows API");
                ErrorHandler.GetInstance().Handle(ex);
            }
        }


        /// <summary>
        /// Escapes backslashes and double quotes for the WQL string literal. If several rows match,
        /// the last Description wins, and an empty ID returns an empty string without querying.
        /// </summary>
        private static string GetMonitorName(string deviceId)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(deviceId))
            {
                IWmi wmiPnPEntity = WmiProvider.CreateWmiInstance("Win32_PnPEntity", WmiScope.Default);
                foreach (Dictionary<string, object> wmiResult in wmiPnPEntity.Query(new string[] { "Description" }, "DeviceID = \"" + deviceId.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""))
                {
                    result = wmiResult["Description"]?.ToString() ?? string.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// Defaults to "Analog" when the name is empty or nothing matches; only a VideoInputType
        /// whose text is "1" yields "Digital".
        /// </summary>
        private static string GetSignalType(string instanceName)
        {
            string result = "Analog";

            if (!string.IsNullOrEmpty(instanceName))
            {
                IWmi wmiProvider = WmiProvider.CreateWmiInstance("WmiMonitorBasicDisplayParams", WmiScope.WMI);
                foreach (Dictionary<string, object> wmiResult in wmiProvider.Query(new string[] { "VideoInputType" }, "InstanceName = \"" + instanceName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""))
                {
                    result = StringHelper.GetValue(wmiResult["VideoInputType"]).Equals("1") ? "Digital" : "Analog";
                }
            }

            return result;
        }

        /// <summary>
        /// Uses a single-quoted WQL literal, so apostrophes are escaped instead of double quotes.
        /// The last matching row wins, and errors are logged and leave the result empty.
        /// </summary>
        private static string GetDriver(string deviceId)
        {
            string result = string.Empty;

            try
            {
                IWmi wmi = WmiProvider.CreateWmiInstance("Win32_PnPSignedDriver", WmiScope.Default);
                foreach (Dictionary<string, object> wmiResult in wmi.Query(new string[] { "DriverVersion" }, string.Format("DeviceID = '{0}'", deviceId.Replace("\\", "\\\\").Replace("'", "\\'"))))
                {
                    result = wmiResult["DriverVersion"]?.ToString() ?? string.Empty;
                    LogUtil.Logger.Info("GetDriver: " + deviceId + " -> " + result);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("An error occured when listing monitor driver for " + deviceId);
                ErrorHandler.GetInstance().Handle(ex);
            }
            return result;
        }

        /// <summary>
        /// Reads the preferred index and the mode list for this instance only, and returns the text
        /// of that one mode or an empty string when none qualifies.
        /// </summary>
        private static string GetPreferredMode(string instanceName)
        {
            string result = string.Empty;
            string iName = instanceName ?? string.Empty;

            try
            {
                IWmi wmiMonitorSourceModes = WmiProvider.CreateWmiInstance("WmiMonitorListedSupportedSourceModes", WmiScope.WMI);

                //Since an instance remains registered even if it is not in use, use the instanceName to identify it.
                //Example: If you unplug the monitor from the computer and remove the power supply from the monitor you can still get supported modes, but the prefered index is invalid;
                foreach (Dictionary<string, object> wmiResult in wmiMonitorSourceModes.Query(new string[] { "PreferredMonitorSourceModeIndex", "MonitorSourceModes" }, "InstanceName =\"" + iName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""))
                {
                    var modes = (System.Management.ManagementBaseObject[])wmiResult["MonitorSourceModes"];
                    int prefModeIndex = -1;
                    try
                    {
                        prefModeIndex = Convert.ToInt32(wmiResult["PreferredMonitorSourceModeIndex"]);

                    }
                    catch
                    {
                        LogUtil.Logger.Error("Error converting preferred mode index.");
                    }

                    // An index that failed to convert stays -1, and one at or past the end of the
                    // list is rejected; both stop the search with an empty result.
                    if ((prefModeIndex == -1) || (prefModeIndex >= modes.Length))
                    {
                        break;
                    }

                    var mode = modes[prefModeIndex];
                    // The refresh rate is an integer division of uints, so 60000/1001 gives 59,
                    // not 59.94. A zero denominator throws and is caught below, leaving the result
                    // empty; the text has two spaces before the parenthesis.
                    result = mode["HorizontalActivePixels"].ToString() + " x " + mode["VerticalActivePixels"].ToString() + "  (" + Convert.ToUInt32(mode["VerticalRefreshRateNumerator"]) / Convert.ToUInt32(mode["VerticalRefreshRateDenominator"]) + "Hz)";
                    break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("An error occured when listing monitors.");
                ErrorHandler.GetInstance().Handle(ex);
            }

            return result;
        }

        /// <summary>
        /// Each row overwrites both keys, so with several display configurations the last one wins.
        /// No rows gives an empty dictionary, and WMI errors are not caught here.
        /// </summary>
        private static Dictionary<string, string> GetScreenFrequency()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            IWmi wmi = WmiProvider.CreateWmiInstance("Win32_DisplayConfiguration", WmiScope.Default);

            foreach (Dictionary<string, object> wmiResult in wmi.Query(new string[] { "BitsPerPel", "DisplayFrequency" }, string.Empty))
            {
                result["BitsPerPel"] = " (" + StringHelper.GetValue(wmiResult["BitsPerPel"]) + "-bit)";
                result["DisplayFrequency"] = " (" + StringHelper.GetValue(wmiResult["DisplayFrequency"]) + "Hz)";
            }

            return result;
        }

        /// <summary>
        /// Convert any Display device ID into its Plug&Play ID
        /// Example\\?\DISPLAY#SAM0D34#4&133c461b&0&UID268698113#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7} becomes DISPLAY\SAM0D34\4&133c461b&0&UID268698113
        /// </summary>
        private static string ConvertToWMIInterfaceName(string deviceId)
        {
            // Skips the four-character \\?\ prefix and cuts at the last '#', dropping the
            // interface GUID; lastIndex is the substring length. For \\?\A#B#C#{g} the last '#' is
            // at index 9, so 5 characters, A#B#C, are taken and become A\B\C.
            int firstIndex = 4;
            int lastIndex = deviceId.LastIndexOf("#") - firstIndex;

            return deviceId.Substring(firstIndex, lastIndex).Replace("#", "\\");
        }

        /// <summary>
        /// A null device name enumerates adapters by index, and an adapter name enumerates that
        /// adapter's monitors. Default ANSI marshalling of this import matches the Ansi layout of
        /// DISPLAY_DEVICE.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        /// <summary>
        /// Fills the DEVMODE for one adapter name; the caller passes ENUMCURRENTSETTINGS as the
        /// mode number.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, uint iModeNum, ref DEVMODE lpDevMode);
    }
}
