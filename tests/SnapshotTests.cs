/*
 * Drives the snapshot add-in's commands through HandleRequest and reads the JSON it returns:
 * errorcode, errordesc and a payload string. The payload's Devices array lists each device with
 * properties that carry a BaseValue and a CurrentValue. Machine describes a WMI inventory by
 * namespace and class, and SetValue adds the registry entries the loaders read. The first load of
 * a module records its baseline, later loads compare against it, and UpdateBaselineCommand adopts
 * the current state. The last tests call DateHelper, JsonHelper and the recursive registry reader
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Evritra.Vantage.Addin;
using Evritra.Vantage.Snapshot;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.UserAddin.Entry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Vantage.Tests
{
    /// <summary>
    /// The LandeNia add-in through its IAddin. Its baseline is the user's file under the program data folder:
    /// each test starts and ends without it. The working folder is the test machine's, where a file named as a
    /// Windows path can stand for a startup program.
    /// </summary>
    public class SnapshotTests : IDisposable
    {
        /// <summary>
        /// Rows of different classes share ids. The sound device and the keyboard have
        /// Win32_PnPSignedDriver rows with the same DeviceID, and the network adapter has one with
        /// its PNPDeviceID. The keyboard's Logitech and the sound card's 6.0, expected below, exist
        /// only in those driver rows.
        /// </summary>
        private const string Machine = @"{ 'wmi': {
            'root\\cimv2': {
                'Win32_Processor': [ { 'DeviceID': 'CPU0', 'Name': 'Test CPU', 'Manufacturer': 'GenuineIntel', 'NumberOfCores': 4, 'NumberOfLogicalProcessors': 8, 'Revision': 1, 'Family': 198 } ],
                'Win32_CacheMemory': [ { 'Purpose': 'L1 Cache', 'Level': 3, 'CacheType': 4, 'MaxCacheSize': 48, 'Associativity': 9 } ],
                'Win32_VideoController': [ { 'Caption': 'Test GPU', 'Name': 'Test GPU', 'AdapterRAM': 1073741824, 'AdapterCompatibility': 'Intel', 'DriverDate': '20230915000000.000000-000', 'DriverVersion': '31.0', 'DeviceID': 'VideoController1', 'PNPDeviceID': 'PCI1' } ],
                'Win32_PhysicalMemory': [ { 'BankLabel': 'BANK 0', 'Capacity': 8589934592, 'DeviceLocator': 'DIMM0', 'Manufacturer': 'Samsung', 'SerialNumber': 'S1' } ],
                'Win32_PhysicalMemoryArray': [ { 'MaxCapacityEx': 33554432 } ],
                'Win32_PageFileUsage': [ { 'AllocatedBaseSize': 1024, 'PeakUsage': 10, 'Caption': 'C:\\pagefile.sys' } ],
                'Win32_SoundDevice': [ { 'Caption': 'Test Audio', 'DeviceID': 'HDAUDIO\\FUNC_01', 'Manufacturer': 'Realtek' } ],
                'Win32_PnPSignedDriver': [ { 'DeviceID': 'HDAUDIO\\FUNC_01', 'DriverVersion': '6.0', 'Manufacturer': 'Realtek' },
                                           { 'DeviceID': 'HID\\KBD1', 'DriverVersion': '10.0', 'Manufacturer': 'Logitech' },
                                           { 'DeviceID': 'PCI\\NIC1', 'DriverVersion': '12.19', 'DriverProviderName': 'Intel' } ],
                'Win32_Keyboard': [ { 'DeviceID': 'HID\\KBD1', 'Description': 'HID Keyboard Device' } ],
                'Win32_BaseBoard': [ { 'Manufacturer': 'Evritra', 'SerialNumber': 'B1' } ],
                'Win32_ComputerSystemProduct': [ { 'Name': 'Test Board' } ],
                'Win32_BIOS': [ { 'Manufacturer': 'Evritra', 'ReleaseDate': '20230630000000.000000+000', 'SMBIOSBIOSVersion': '1.62', 'SMBIOSMajorVersion': 3, 'SMBIOSMinorVersion': 2, 'SerialNumber': 'S1' } ],
                'Win32_OperatingSystem': [ { 'Caption': 'Test Windows', 'Version': '10.0.19045', 'BuildNumber': '19045', 'WindowsDirectory': 'C:\\Windows', 'SystemDirectory': 'C:\\Windows\\system32', 'CSName': 'PC1' } ],
                'Win32_NetworkAdapter': [ { 'Name': 'Test Ethernet', 'AdapterType': 'Ethernet 802.3', 'MACAddress': '00:11:22:33:44:55', 'NetConnectionID': 'Ethernet', 'NetConnectionStatus': 2, 'Speed': 1000000000, 'DeviceID': '1', 'GUID': '{1}', 'PNPDeviceID': 'PCI\\NIC1' } ],
                'Win32_NetworkAdapterConfiguration': [ { 'IPEnabled': false, 'MACAddress': null } ],
                'Win32_PnPEntity': [ { 'DeviceID': 'DISPLAY\\TST0001\\1', 'Description': 'Generic PnP Monitor' } ],
                'Win32_Printer': [ { 'Caption': 'Office Printer', 'DriverName': 'PCL 6', 'DeviceID': 'Office Printer', 'Default': true, 'Local': true },
                                   { 'Caption': 'Fax', 'DriverName': 'Fax', 'DeviceID': 'Fax', 'Default': false, 'Local': true } ],
                'Win32_PointingDevice': [ { 'DeviceID': 'ACPI\\TP0001', 'Name': 'Touchpad', 'Manufacturer': 'ELAN' } ],
                'Win32_CDROMDrive': [ { 'Caption': 'DVD Drive', 'Name': 'DVD Drive', 'SerialNumber': 'D1', 'MfrAssignedRevisionLevel': '1.0', 'Drive': 'D:', 'DeviceID': 'CDROM1' } ]
            },
            'root\\wmi': {
                'WmiMonitorID': [ { 'InstanceName': 'DISPLAY\\TST0001\\1_0', 'SerialNumberID': null } ]
            },
            'root\\Microsoft\\Windows\\Storage': {
                'MSFT_Disk': [ { 'ObjectId': 'disk0', 'FriendlyName': 'Test SSD', 'Size': 512110190592, 'SerialNumber': 'SN0', 'Path': '\\\\?\\disk0', 'BusType': 17 } ]
            } } }";

        /// <summary>
        /// The field initializer runs before the constructor body changes the current directory, so
        /// this holds the original folder for Dispose to restore.
        /// </summary>
        private readonly string _workingFolder = Directory.GetCurrentDirectory();

        public SnapshotTests()
        {
            new BaselineManager().DeleteBaseline();
            // The baseline is deleted before switching folders, and every test then runs with
            // TestMachine.Folder as its current directory.
            Directory.SetCurrentDirectory(TestMachine.Folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_workingFolder);
            new BaselineManager().DeleteBaseline();
        }

        [Fact]
        public void GetAddinVersionAnswersTheAddinsVersionBareAndAsJsonInVersion2()
        {
            TestMachine.Stubs("{}");
            var version = typeof(AddinEntry).Assembly.GetName().Version.ToString();

            Assert.Equal(version, (string)Request("GetAddinVersionCommand")["payload"]);
            // Version 2 of the command, named with @2, wraps the same version text in a JSON
            // object under the key version.
            Assert.Equal(version, (string)JObject.Parse((string)Request("GetAddinVersionCommand@2")["payload"])["version"]);
        }

        /// <summary>
        /// Each row names a device by its DeviceId and gives one expected property value. Sizes are
        /// computed from bytes in units of 1024: 1073741824 is 1.00 GB, 8589934592 is 8.00 GB and
        /// 512110190592 is 476.94 GB. The memory id joins DeviceLocator and BankLabel, the video id
        /// joins Name and PNPDeviceID with |, and the motherboard date comes from the BIOS
        /// ReleaseDate 20230630.
        /// </summary>
        [Theory]
        [InlineData("LoadProcessorInfoCommand", "L1 Cache-Data", "L1")]
        [InlineData("LoadVideoCardsInfoCommand", "Test GPU|PCI1", "1.00 GB")]
        [InlineData("LoadMemoryInfoCommand", "DIMM0BANK 0", "8.00 GB")]
        [InlineData("LoadSoundCardsInfoCommand", @"HDAUDIO\FUNC_01", "6.0")]
        [InlineData("LoadStartupProgramsInfoCommand", @"""C:\App\app.exe"" /log=D:\Logs", "app")]
        [InlineData("LoadDisplayDevicesInfoCommand", @"DISPLAY\TST0001\1", "Generic PnP Monitor")]
        [InlineData("LoadPrinterDevicesInfoCommand", "Office Printer", "True")]
        [InlineData("LoadMouseDevicesInfoCommand", "Touchpad", "ELAN")]
        [InlineData("LoadWebBrowsersInfoCommand", "Microsoft Edge", "")]
        [InlineData("LoadCdRomDrivesInfoCommand", "DVD Drive", "D:")]
        [InlineData("LoadStorageDevicesInfoCommand", @"\\?\disk0", "476.94 GB")]
        [InlineData("LoadKeyboardDevicesInfoCommand", @"HID\KBD1", "Logitech")]
        [InlineData("LoadMotherboardInfoCommand", "Test Board", "06-30-2023")]
        [InlineData("LoadInstalledProgramsInfoCommand", "7-Zip", "23.01")]
        [InlineData("LoadOperatingSystemsInfoCommand", "Test Windows", "19045")] // no Windows Update agent here: only its last check stays empty
        [InlineData("LoadNetworkDevicesInfoCommand", "Test Ethernet", "00:11:22:33:44:55")]
        public void EachLoadCommandAnswersTheMachinesDevicesWithTheirFirstReadAsBaseline(string command, string deviceId, string value)
        {
            TestMachine.Stubs(Machine);
            // The empty file stands for the quoted executable of the Run entry below. The
            // program's id is then the whole command line, parameters included.
            File.WriteAllText(@"C:\App\app.exe", string.Empty);
            SetValue(@"Microsoft\Windows\CurrentVersion\Run", "app", @"""C:\App\app.exe"" /log=D:\Logs");
            // A browser's display name is the default value of its StartMenuInternet key.
            SetValue(@"WOW6432Node\Clients\StartMenuInternet\Microsoft Edge", string.Empty, "Microsoft Edge");
            SetValue(@"Microsoft\Internet Explorer", "svcVersion", "11.0");
            SetValue(@"Microsoft\Windows\CurrentVersion\Uninstall\7-Zip", "DisplayName", "7-Zip");
            SetValue(@"Microsoft\Windows\CurrentVersion\Uninstall\7-Zip", "DisplayVersion", "23.01");

            // Descendants searches objects at any depth, and Single requires exactly one device
            // with that id.
            var device = Devices(Request(command)).Descendants().OfType<JObject>().Single(d => (string)d["DeviceId"] == deviceId);

            Assert.Contains(device["Properties"], p => (string)p["CurrentValue"] == value);
            // No baseline existed before, so this first read becomes the baseline and every
            // BaseValue equals its CurrentValue.
            Assert.All(device["Properties"], p => Assert.Equal((string)p["BaseValue"], (string)p["CurrentValue"]));
        }

        [Fact]
        public void AStartupProgramFoundOnThePathKeepsItsParameters()
        {
            TestMachine.Stubs(Machine);
            // Only the bare file name goes into the Run value, so the loader has to find the file
            // through PATH.
            var folder = Directory.CreateDirectory(Path.Combine(TestMachine.Folder, "bin")).FullName;
            File.WriteAllText(Path.Combine(folder, "Evritra Tool.exe"), string.Empty);
            SetValue(@"Microsoft\Windows\CurrentVersion\Run", "tool", @"""Evritra Tool.exe"" /silent");
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide, so it is restored in finally even when the assertion fails.
            Environment.SetEnvironmentVariable("PATH", path + ";" + folder);
            try
            {
                // The id becomes the full path with the parameter appended after a space.
                Assert.Contains(Devices(Request("LoadStartupProgramsInfoCommand")), d => (string)d["DeviceId"] == Path.Combine(folder, "Evritra Tool.exe") + " /silent");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void TwoDisplaysWithoutSerialNumbersAreTwoDevices()
        {
            // Inserts a second WmiMonitorID row, also without a serial number, right after the
            // first one.
            TestMachine.Stubs(Machine.Replace(@"'SerialNumberID': null }", @"'SerialNumberID': null }, { 'InstanceName': 'DISPLAY\\TST0002\\1_0', 'SerialNumberID': null }"));

            // The ids are the instance names without their trailing _0, in the order of the WMI
            // rows.
            Assert.Equal(new[] { @"DISPLAY\TST0001\1", @"DISPLAY\TST0002\1" }, Devices(Request("LoadDisplayDevicesInfoCommand")).Select(d => (string)d["DeviceId"]));
        }

        [Fact]
        public void ANetworkAdapterStaysWhenAccessConnectionsHasNoPath()
        {
            TestMachine.Stubs(Machine);
            // The App Paths default value here is only a file name, with no folder.
            SetValue(@"Microsoft\Windows\CurrentVersion\App Paths\Access Connections.exe", string.Empty, "Access Connections.exe");

            Assert.Contains(Devices(Request("LoadNetworkDevicesInfoCommand")), d => (string)d["DeviceId"] == "Test Ethernet");
        }

        [Fact]
        public void ABrowserWithoutADisplayNameIsListedByItsKey()
        {
            TestMachine.Stubs(Machine);
            // The opera key has no default value, only a Capabilities subkey with ApplicationName,
            // and the expected id is the key's own name.
            SetValue(@"WOW6432Node\Clients\StartMenuInternet\opera\Capabilities", "ApplicationName", "Opera");

            Assert.Contains(Devices(Request("LoadWebBrowsersInfoCommand")), d => (string)d["DeviceId"] == "opera");
        }

        [Fact]
        public void BrowsersOfBothRegistryViewsAreListed()
        {
            TestMachine.Stubs(Machine);
            SetValue(@"WOW6432Node\Clients\StartMenuInternet\Microsoft Edge", string.Empty, "Microsoft Edge");
            // Edge sits under WOW6432Node and Firefox under the plain Clients key; both must be
            // listed.
            SetValue(@"Clients\StartMenuInternet\Firefox-308046B0AF4A39CB", string.Empty, "Mozilla Firefox");

            var browsers = Devices(Request("LoadWebBrowsersInfoCommand")).Select(d => (string)d["DeviceId"]);
            Assert.Contains("Microsoft Edge", browsers);
            Assert.Contains("Mozilla Firefox", browsers);
        }

        [Fact]
        public void ALoadShowsWhatChangedSinceTheBaselineAndUpdateBaselineSettlesIt()
        {
            // The first load records A and B as the baseline. The ROOT\0 device has no name or
            // manufacturer and appears in none of the lists.
            TestMachine.Stubs(Mice("Mouse A", "Mouse B"));
            Request("LoadMouseDevicesInfoCommand");

            TestMachine.Stubs(Mice("Mouse A", "Mouse C"));
            // With B gone and C added, B stays in the list with a null CurrentValue, C appears
            // with a null BaseValue, and A is unchanged.
            var devices = Devices(Request("LoadMouseDevicesInfoCommand"));
            Assert.Equal(new[] { "Mouse A", "Mouse B", "Mouse C" }, devices.Select(d => (string)d["DeviceId"]));
            Assert.Equal(new[] { "Mouse A", "Mouse B", null }, devices.Select(d => (string)d["Properties"][0]["BaseValue"]));
            Assert.Equal(new[] { "Mouse A", null, "Mouse C" }, devices.Select(d => (string)d["Properties"][0]["CurrentValue"]));

            // After UpdateBaselineCommand the removed B is no longer listed, and both remaining
            // mice compare equal.
            Assert.Equal(0, (int)Request("UpdateBaselineCommand")["errorcode"]);
            devices = Devices(Request("LoadMouseDevicesInfoCommand"));
            Assert.Equal(new[] { "Mouse A", "Mouse C" }, devices.Select(d => (string)d["DeviceId"]));
            Assert.All(devices, d => Assert.Equal((string)d["Properties"][0]["BaseValue"], (string)d["Properties"][0]["CurrentValue"]));
        }

        [Fact]
        public void ReturnCodes()
        {
            TestMachine.Stubs("{}");
            // With an empty machine, the processor module fails with 500 and a message. The CD-ROM
            // module instead answers inside its payload with ReturnCode INVALID_DATA, and an
            // unknown command gives 404.
            var unread = Request("LoadProcessorInfoCommand");
            Assert.Equal(500, (int)unread["errorcode"]);
            Assert.Equal("Unable to read UserProcessors", (string)unread["errordesc"]);
            Assert.Equal("INVALID_DATA", (string)JObject.Parse((string)Request("LoadCdRomDrivesInfoCommand")["payload"])["ReturnCode"]);
            Assert.Equal(404, (int)Request("NoSuchCommand")["errorcode"]);

            // a module that could not be read has no baseline yet: its first read records it
            TestMachine.Stubs(Machine);
            var cpu = Devices(Request("LoadProcessorInfoCommand")).First();
            Assert.Equal("CPU0", (string)cpu["DeviceId"]);
            Assert.All(cpu["Properties"], p => Assert.Equal((string)p["BaseValue"], (string)p["CurrentValue"]));
        }

        private static JObject Request(string command)
        {
            var request = new JObject { ["contract"] = "Evritra.Vantage.Snapshot.UserAddin", ["command"] = command };
            // Each request carries the add-in's contract and the command name. HandleRequest is
            // passed null as its second argument and answers with a JSON string.
            return JObject.Parse(TestMachine.Export<IAddin>(typeof(AddinEntry)).HandleRequest(request.ToString(), null));
        }

        private static JArray Devices(JObject response)
        {
            // Checking errorcode first makes a failing command fail here, rather than later at a
            // missing payload.
            Assert.Equal(0, (int)response["errorcode"]);
            return (JArray)JObject.Parse((string)response["payload"])["Devices"];
        }

        private static void SetValue(string key, string name, string value)
        {
            // CreateSubKey also creates any missing parent keys under HKLM\SOFTWARE.
            using (var registryKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\" + key))
            {
                registryKey.SetValue(name, value);
            }
        }

        /// <summary>A machine with these pointing devices and one that tells nothing.</summary>
        private static string Mice(params string[] names)
        {
            var mice = new JArray(names.Select(n => new JObject { ["DeviceID"] = n, ["Name"] = n, ["Manufacturer"] = "Contoso" }));
            mice.Add(new JObject { ["DeviceID"] = "ROOT\\0", ["Name"] = null, ["Manufacturer"] = null });
            // Only Win32_PointingDevice exists on this machine, so only the mouse loader finds any
            // data.
            return new JObject { ["wmi"] = new JObject { [@"root\cimv2"] = new JObject { ["Win32_PointingDevice"] = mice } } }.ToString();
        }

        // The snapshot helpers that the loaders call

        [Fact]
        public void ADisplaysPreferredModeShowsTheRefreshRateOfThatMode()
        {
            // Preferred mode index 0 picks the only mode listed. 148500000 / 2475000 gives 60 Hz,
            // which is shown after the 1920 x 1080 size.
            TestMachine.Stubs(@"{ 'wmi': {
                'root\\cimv2': { 'Win32_DisplayConfiguration': [ { 'BitsPerPel': 32, 'DisplayFrequency': 144 } ] },
                'root\\wmi': {
                    'WmiMonitorID': [ { 'InstanceName': 'DISPLAY\\TST0001\\1_0', 'SerialNumberID': null } ],
                    'WmiMonitorListedSupportedSourceModes': [ { 'InstanceName': 'DISPLAY\\TST0001\\1_0', 'PreferredMonitorSourceModeIndex': 0, 'MonitorSourceModes': [
                        { '__CLASS': 'VideoModeDescriptor', 'HorizontalActivePixels': 1920, 'VerticalActivePixels': 1080, 'VerticalRefreshRateNumerator': 148500000, 'VerticalRefreshRateDenominator': 2475000 } ] } ]
                } } }");

            var display = Devices(Request("LoadDisplayDevicesInfoCommand")).Single();

            Assert.Contains(display["Properties"], p => (string)p["CurrentValue"] == "1920 x 1080  (60Hz)");
        }

        [Fact]
        public void ConvertToStringLeavesTheThreadsCultureAsItWas()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The culture is read before being restored, so a leaked culture still fails the
            // assertion without spilling into other tests.
            DateHelper.ConvertToString(new DateTime(2023, 6, 30), "de-DE");
            var after = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;

            Assert.Equal(culture, after);
        }

        [Fact]
        public void DeserializeJsonReadsEachValueAsTheTypeOfItsSample()
        {
            // The empty List<int> in the sample tells DeserializeJson to read ids as a list of
            // int.
            var values = JsonHelper.DeserializeJson(new Hashtable { ["ids"] = new List<int>() }, "{ 'ids': [1, 2] }");

            Assert.Equal(new[] { 1, 2 }, (List<int>)values["ids"]);
        }

        [Fact]
        public void DeserializeJsonGivesAKeyMissingFromTheJsonNoValue()
        {
            // The sample asks for names, which the JSON does not contain, so that entry is null.
            var values = JsonHelper.DeserializeJson(new Hashtable { ["names"] = new List<string>() }, "{ 'ids': [1, 2] }");

            Assert.Null(values["names"]);
        }

        [Fact]
        public void RecursiveRegistryValuesKeepTheFirstOfValuesNamedAlikeInSubkeys()
        {
            // All three keys set an unnamed default value, so the same name appears at the root
            // and in both A and B.
            SetValue(@"Evritra\Values", string.Empty, "root");
            SetValue(@"Evritra\Values\A", string.Empty, "a");
            SetValue(@"Evritra\Values\B", string.Empty, "b");

            // With the recursive flag the subkeys are read too, and the root's value, read first,
            // is the one that is kept.
            var values = Snapshot.Core.Windows.Registry.GetValues<string>(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Values", true);

            Assert.Equal("root", values[string.Empty]);
        }
    }
}
