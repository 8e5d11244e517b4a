/*
 * Checks the device information readers against a stubbed machine: WindowsInfo for operating
 * system facts, VantageTagAgent for tag dictionaries and the disk reader for physical disks from
 * WMI. Machine stubs WinRT answers for languages, S mode, touch and device classes, then writes
 * the Windows version, preload signature and processor architecture values. It returns the same
 * registry object so a test can add values before building the readers. The disk test replaces
 * these stubs with WMI classes, typed properties and associator queries, and reads the result
 * through Device.Disk.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.DeviceInformation.Disk;
using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.DeviceInformation.Tag;
using Evritra.VantageService.Utilities.RegistryUtil;
using Xunit;

namespace Evritra.Vantage.Tests
{
    public class DeviceTests
    {
        private const string CurrentVersion = @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string UserRoot = @"HKCU\SOFTWARE\Evritra"; // the user tags are under it

        private static IRegistryQuery Machine(string productName)
        {
            TestMachine.Stubs(@"{ ""winrt"": { ""languages"": [""zh-CN"", ""en-US""], ""sMode"": true, ""touchPresent"": 1,
                ""devices"": { ""VideoCapture"": [""Integrated Camera""], ""Battery"": [] } } }");
            // This single registry instance is written here, returned, and then passed to the
            // readers, so they see every value a test adds.
            var registry = Device.Registry;
            // Clears the HKLM tree that holds machine tags, so values written by an earlier test
            // do not leak into this one.
            registry.DeleteKey(@"HKLM\SOFTWARE\Evritra", true);
            // The version is stored as separate values: major 10, minor 0, build 19045 and UBR
            // 3803. The tests expect them joined as 10.0.19045.3803.
            registry.WriteValue(CurrentVersion, "ProductName", productName, true, RegistryValueType.String);
            registry.WriteValue(CurrentVersion, "CurrentMajorVersionNumber", 10, true, RegistryValueType.RegDWord);
            registry.WriteValue(CurrentVersion, "CurrentMinorVersionNumber", 0, true, RegistryValueType.RegDWord);
            registry.WriteValue(CurrentVersion, "CurrentBuildNumber", "19045", true, RegistryValueType.String);
            registry.WriteValue(CurrentVersion, "UBR", 3803, true, RegistryValueType.RegDWord);
            registry.WriteValue(@"HKLM\SOFTWARE\Microsoft\Windows\Signature", "ImageType", "EVRITRA-PRELOAD", true, RegistryValueType.String);
            registry.WriteValue(@"HKLM\SYSTEM\CurrentControlSet\Control\Session Manager\Environment", "PROCESSOR_ARCHITECTURE", "AMD64", true, RegistryValueType.String);
            return registry;
        }

        [Fact]
        public void WindowsInfoReadsTheOsFromTheRegistryAndWinRt()
        {
            var os = new WindowsInfo(Machine("Windows 10 Enterprise"));

            // The test expects the SKU WIN10 from a product name containing 10, and bitness 64
            // alongside the AMD64 architecture value written by Machine.
            Assert.Equal("10.0.19045.3803", os.OsFullVersion);
            Assert.Equal("WIN10", os.OsSku);
            Assert.Equal("Windows 10 Enterprise", os.OsName);
            Assert.Equal("64", os.OsBitness);
            Assert.True(os.IsEnterpriseDomain);
            Assert.Equal("EVRITRA-PRELOAD", os.PreloadSignature);
            // Machine writes no first-run value, so the date is only required to fall within the
            // last minute.
            Assert.True(DateTime.Now - os.FirstRunDate < TimeSpan.FromMinutes(1));
            // The first stubbed language, zh-CN, is expected back in the lowercase script form
            // zh-hans.
            Assert.Equal("zh-hans", os.CurrentLocale);
            Assert.True(os.IsSMode);
            // Machine writes no region, so the geo value is only required to be non-empty.
            Assert.False(string.IsNullOrEmpty(os.CurrentGeo));
        }

        [Fact]
        public void AProductNameWithoutANumberLeavesOnlyTheSkuUnset()
        {
            // A product name without a number leaves only OsSku null; the name and preload
            // signature are still read.
            var os = new WindowsInfo(Machine("Windows Server Datacenter"));

            Assert.Null(os.OsSku);
            Assert.Equal("Windows Server Datacenter", os.OsName);
            Assert.Equal("EVRITRA-PRELOAD", os.PreloadSignature);
        }

        [Fact]
        public void TagsComeFromTheSystemTheRegistryAndTheUser()
        {
            var registry = Machine("Windows 10 Pro");
            // Machine tags come from two registry keys, one of them under WOW6432Node. Each value
            // name is expected as a tag key with its string value, for example Imc.Tag = 1.
            registry.WriteValue(@"HKLM\SOFTWARE\Evritra\ImController\Applicability\Tags", "Imc.Tag", "1", true, RegistryValueType.String);
            registry.WriteValue(@"HKLM\SOFTWARE\WOW6432Node\Evritra\VantageService\DeviceTags", "Vantage.Tag", "2", true, RegistryValueType.String);
            // A default value on this CLSID key is expected to produce the System.Audio tag
            // asserted below.
            registry.WriteValue(@"HKCR\CLSID\{6A28A945-790C-4B68-B0F4-34EEB1626EE3}", "", "Dolby", true, RegistryValueType.String);
            var agent = new VantageTagAgent(new WindowsInfo(registry), registry);
            try
            {
                // SetUserTags is static and writes under UserRoot; the finally block deletes that
                // root so user tags do not carry into later tests.
                VantageTagAgent.SetUserTags(new Dictionary<string, string> { ["User.Theme"] = "dark" });

                var device = agent.DeviceTags;
                Assert.Equal("10.0.19045.3803", device["System.OsVersion"]);
                Assert.Equal("true", device["System.Os.OobeWeek"]);
                Assert.Equal("true", device["System.SMode"]);
                Assert.Equal("true", device["System.Camera.Installed"]);
                Assert.Equal("true", device["System.Touch.IsEnabled"]);
                Assert.Equal("true", device["System.Audio.Dolby"]);
                // The stub lists no batteries, and the battery tag is expected to be absent rather
                // than false. The enterprise tag is likewise absent for a Pro product name.
                Assert.False(device.ContainsKey("System.Battery.Installed"));
                Assert.False(device.ContainsKey("System.IsEnterpriseDevice"));
                Assert.Equal("1", device["Imc.Tag"]);
                Assert.Equal("2", device["Vantage.Tag"]);
                Assert.Equal("dark", agent.UserTags["User.Theme"]);
                // AllTags combines user and machine tags, so one lookup finds each kind.
                Assert.Equal(new[] { "dark", "1" }, new[] { agent.AllTags["User.Theme"], agent.AllTags["Imc.Tag"] });
            }
            finally
            {
                registry.DeleteKey(UserRoot, true);
            }
        }

        [Fact]
        public void TagsStayWholeWhileAReadRefreshesThem()
        {
            var registry = Machine("Windows 10 Pro");
            var agent = new VantageTagAgent(new WindowsInfo(registry), registry);
            var tags = agent.DeviceTags;
            // Every key from the earlier snapshot must still be found with an equal value after
            // the refresh. The test fails if a refresh exposes a missing or changed tag.
            Thread.Sleep(TimeSpan.FromSeconds(3.1)); // the next read refreshes them

            foreach (var tag in tags)
                Assert.Equal(tag.Value, agent.DeviceTags[tag.Key]);
        }

        [Fact]
        public void PhysicalDisksAreReadFromWmiWithTheirPartitions()
        {
            // The @types block gives the CIM types of properties read as unsigned numbers. The
            // @associators list names the queries the disk answers, which link it to its
            // partitions and volume.
            TestMachine.Stubs(@"{ ""wmi"": {
                ""root\\cimv2"": { ""Win32_DiskDrive"": [
                    { ""PNPDeviceID"": ""SCSI\\DISK&VEN_NVME&PROD_PM9A1\\4&2F0C&0&000000"", ""Model"": ""PM9A1 NVMe 512GB"" } ] },
                ""root\\Microsoft\\Windows\\Storage"": {
                    ""@types"": {
                        ""MSFT_PhysicalDisk"": { ""MediaType"": ""uint16"", ""BusType"": ""uint16"", ""Size"": ""uint64"" },
                        ""MSFT_Partition"": { ""PartitionNumber"": ""uint32"", ""Size"": ""uint64"", ""DriveLetter"": ""char16"" } },
                    ""MSFT_Disk"": [ { ""Number"": 0, ""Path"": ""\\\\?\\scsi#disk&ven_nvme&prod_pm9a1#4&2f0c&0&000000#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}"",
                        ""ObjectId"": ""{1}\\\\PC\\WSP_Disk.ObjectId=\""{b7}:DI:0\"""", ""@associators"": [ ""MSFT_Partition WHERE DiskNumber = 0"", ""MSFT_Volume"" ] } ],
                    ""MSFT_PhysicalDisk"": [ { ""DeviceId"": ""0"", ""MediaType"": 4, ""BusType"": 17, ""SerialNumber"": ""S6XNNS0T"", ""Size"": 512110190592 } ],
                    ""MSFT_Partition"": [
                        { ""DiskNumber"": 0, ""PartitionNumber"": 1, ""Size"": 272629760, ""DriveLetter"": """", ""IsHidden"": true },
                        { ""DiskNumber"": 0, ""PartitionNumber"": 4, ""Size"": 1048576000, ""DriveLetter"": """", ""IsHidden"": false } ],
                    ""MSFT_Volume"": [ { ""DriveLetter"": ""C"" } ] } } }");

            // The test expects Path and Model from the Win32_DiskDrive entry with the matching
            // device id. Serial and size come from MSFT_PhysicalDisk, and the numeric media type 4
            // and bus type 17 are reported as SSD and NVMe.
            var disk = Device.Disk.FetchPhysicalDisks().Single();

            Assert.Equal(@"SCSI\DISK&VEN_NVME&PROD_PM9A1\4&2F0C&0&000000", disk.Path);
            Assert.Equal("PM9A1 NVMe 512GB", disk.Model);
            Assert.Equal("SSD", disk.MediaType);
            Assert.Equal(DiskBusType.NVMe, disk.BusType);
            Assert.Equal("S6XNNS0T", disk.SerialNumber);
            Assert.Equal(512110190592UL, disk.Size);
            // Of the two stubbed partitions, only number 4 is expected back; number 1 is marked
            // hidden.
            var partition = disk.Partitions.Single();
            Assert.Equal(4u, partition.Index);
            Assert.Equal(1048576000UL, partition.Size);
        }
    }
}
