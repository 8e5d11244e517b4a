using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Evritra.Vantage.Addin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Vantage.Tests
{
    /// <summary>The BrariRo service commands: the hardware scan and the system update answer from the stand-in file's rpc section.</summary>
    public class BrariRoServiceTests
    {
        /// <summary>
        /// This literal appears exactly once in Machine and doubles as the marker that Stubs
        /// replaces with scanProgress copies of itself, so Do-Scan sends that many 50 percent
        /// progress answers before its result.
        /// </summary>
        private const string ScanProgress = "{ 'percentage': 50, 'payload': { 'PercentageComplete': 50, 'Responses': [] } }";

        /// <summary>
        /// Written with single quotes that Stubs turns into double quotes. In this verbatim string,
        /// 'root\\cimv2' is JSON for root\cimv2. MAKER, HARDWARE_BUSY and UPDATE_STATUS are
        /// placeholders; HARDWARE_BUSY stands unquoted so that it becomes a JSON boolean.
        /// </summary>
        private const string Machine = @"{
          'wmi': { 'root\\cimv2': {
            'Win32_ComputerSystem': [ { 'Manufacturer': 'MAKER', 'Model': '20WK0012US', 'SystemFamily': 'ThinkPad X13', 'PCSystemType': 1 } ],
            'Win32_BIOS': [ { 'SerialNumber': 'PF3K9A2X' } ] } },
          'rpc': {
            'SystemManagement.HardwareScan.General': {
              'Get-Status': { 'response': { 'percentage': 0, 'payload': { 'IsScanInProgress': HARDWARE_BUSY } } },
              'Get-ItemsToScan': { 'response': { 'percentage': 0, 'payload': { 'CategoryInformation': [
                { 'Id': 'MEM', 'Name': 'Memory', 'Groups': [
                  { 'Id': 'DIMM0', 'Name': 'A', 'Tests': [ { 'Id': 'Q', 'Name': 'Quick', 'GroupID': '1' }, { 'Id': 'F', 'Name': 'Full', 'GroupID': '2' } ] },
                  { 'Id': 'DIMM1', 'Name': 'B', 'Tests': [ { 'Id': 'Q', 'Name': 'Quick', 'GroupID': '1' }, { 'Id': 'F', 'Name': 'Full', 'GroupID': '2' } ] } ] },
                { 'Id': 'STOR', 'Name': 'Storage', 'Groups': [
                  { 'Id': 'DISK0', 'Name': 'C', 'Tests': [ { 'Id': 'S', 'Name': 'Smart', 'GroupID': '1' }, { 'Id': 'R', 'Name': 'Read', 'GroupID': '2' } ] } ] } ] } } },
              'Do-Scan': {
                'progress': [ " + ScanProgress + @" ],
                'response': { 'percentage': 100, 'payload': { 'PercentageComplete': 100, 'StartDate': '2024-05-02T10:00:00', 'Responses': [ { 'GroupResults': [
                  { 'Id': 'DIMM0', 'ModuleName': 'Memory', 'ResultCode': 0, 'TestResults': [ { 'ID': 'Q', 'PercentageComplete': '100', 'Result': 'Pass' } ] },
                  { 'Id': 'DIMM1', 'ModuleName': 'Memory', 'ResultCode': 7, 'TestResults': [ { 'ID': 'Q', 'PercentageComplete': '100', 'Result': 'Fail' } ] },
                  { 'Id': 'DISK0', 'ModuleName': 'Storage', 'ResultCode': 0, 'TestResults': [
                    { 'ID': 'S', 'PercentageComplete': '100', 'Result': 'Pass' }, { 'ID': 'R', 'PercentageComplete': '100', 'Result': 'Warning' } ] } ] } ] } } } },
            'SystemOptimization.SystemUpdate': {
              'Get-UpdateStatus': { 'response': { 'payload': { 'status': 'UPDATE_STATUS' } } },
              'Get-AvailableUpdates': {
                'progress': [ { 'percentage': 40, 'payload': {} } ],
                'response': { 'percentage': 100, 'payload': { 'status': '0', 'updateList': [
                  { 'packageID': 'n1', 'packageName': 'Graphics', 'packageRebootType': 'RebootRequested', 'packageSeverity': 'Recommended' },
                  { 'packageID': 'n2', 'packageName': 'BIOS', 'packageRebootType': 'PowerOffForced', 'packageSeverity': 'Critical' } ] } } },
              'Do-DownloadAndInstallUpdates': {
                'progress': [ { 'percentage': 30, 'payload': { 'downloadSize': '1', 'totalSize': '2' } },
                              { 'percentage': 60, 'payload': { 'packageID': 'n1', 'downloadNumber': '1', 'totalNumber': '2' } } ],
                'response': { 'percentage': 100, 'payload': { 'status': '0', 'updateResultList': [
                  { 'packageID': 'n1', 'actionResult': 'SUCCESS' }, { 'packageID': 'n2', 'actionResult': 'FAILURE' } ] } } } } } }";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own add-in and starts
        /// from the default machine.
        /// </summary>
        private readonly IAddin _addin;

        public BrariRoServiceTests()
        {
            // The default machine: maker Evritra, no hardware scan running, update status IDLE and
            // one scan progress answer.
            Stubs();
            _addin = TestMachine.Export<IAddin>(typeof(BrariRo.Entry.AddinEntry));
        }

        private static void Stubs(string maker = "Evritra", bool hardwareBusy = false, string updateStatus = "IDLE", string updatesAnswer = null, int scanProgress = 1)
        {
            // The marker is replaced before the quotes are converted, since ScanProgress itself is
            // written with single quotes. A scanProgress of 3 gives three identical progress
            // answers, and 0 gives an empty progress list.
            var machine = JObject.Parse(Machine.Replace(ScanProgress, string.Join(", ", Enumerable.Repeat(ScanProgress, scanProgress))).Replace('\'', '"').Replace("MAKER", maker)
                .Replace("HARDWARE_BUSY", hardwareBusy ? "true" : "false").Replace("UPDATE_STATUS", updateStatus));
            if (updatesAnswer != null) // the update add-in's last answer to the search and to the install, in place of its JSON
                foreach (var command in new[] { "Get-AvailableUpdates", "Do-DownloadAndInstallUpdates" })
                    machine["rpc"]["SystemOptimization.SystemUpdate"][command]["response"]["payload"] = updatesAnswer;
            // Each call rebuilds from the template with all other arguments at their defaults, so
            // a later call also undoes an earlier one's changes.
            TestMachine.Stubs(machine.ToString());
        }

        [Fact]
        public void HardwareScanGivesEachDeviceOfTheFirstModuleItsResult()
        {
            Payload("Start-SysDiag"); // the scan goes on in the background

            // Finished needs both Complete and not IsRunning, since the state can report one
            // without the other while the scan thread ends.
            var state = Until("Get-SysDiagState", Finished);
            Assert.Equal(0, (int)state["Exception"]);
            Assert.Equal("20WK0012US", (string)state["MTM"]);
            Assert.Equal("2024-05-02", (string)state["TestDate"]);
            // Do-Scan answers for Memory and Storage, yet the whole-system scan is expected to
            // report only the Memory module, with its two DIMMs.
            var devices = ((JArray)state["Modules"]).Single()["Devices"];
            Assert.Equal(new[] { "DIMM0", "DIMM1" }, devices.Select(d => (string)d["ID"]));
            Assert.Equal(new[] { "Q", "Q" }, devices.Select(d => (string)d["QTests"].Single()["ID"])); // the quick tests, GroupID 1
            // A passed quick test is expected as Result 1 and the failed one as 0.
            Assert.Equal(new[] { 1, 0 }, devices.Select(d => (int)d["QTests"].Single()["Result"])); // pass, fail
            Assert.Equal(1, (int)devices[0]["Result"]);
            // The device's ResultCode is expected as the text of the group's numeric ResultCode 7.
            Assert.Equal("7", (string)devices[1]["ResultCode"]);
        }

        [Fact]
        public void ModuleScanRunsTheNamedModulesAndTheExtendedTestsOfType1()
        {
            // The name is given in lower case while the category is "Storage", so this expects
            // module names to match regardless of case; Type 1 adds the GroupID 2 tests as
            // extended tests.
            Payload("Start-ModuleDiag", "[{\"Name\":\"storage\",\"Type\":1}]");

            var disk = Until("Get-SysDiagState", Finished)["Modules"].Single()["Devices"].Single();
            Assert.Equal("DISK0", (string)disk["ID"]);
            Assert.Equal(1, (int)disk["QTests"].Single()["Result"]);
            Assert.Equal(3, (int)disk["ETests"].Single()["Result"]); // warning
            // The device's overall Result stays 1 even though its extended test gave a warning.
            Assert.Equal(1, (int)disk["Result"]);
        }

        [Fact]
        public void AStartWhileAScanRunsGetsThatScansState()
        {
            // Five hundred progress answers keep the first scan busy long enough for the second
            // start to arrive while it runs.
            Stubs(scanProgress: 500); // a scan that takes a while
            Assert.True((bool)Payload("Start-SysDiag")["IsRunning"]); // claimed before it answers: no other start comes between
            Payload("Start-ModuleDiag", "[{\"Name\":\"Storage\",\"Type\":1}]");

            // The state still names Memory, the first scan's module, so the Storage start did not
            // replace it.
            Assert.Equal("Memory", (string)Until("Get-SysDiagState", Finished)["Modules"].Single()["Name"]);
        }

        [Fact]
        public void DriverScanListsTheAvailableUpdates()
        {
            var start = Payload("Start-DriverScan");
            Assert.Equal(0, (int)start["Exception"]);
            // On the default machine (maker Evritra, ThinkPad family, PCSystemType 1), both flags
            // are expected to be true.
            Assert.True((bool)start["IsThink"]);
            Assert.True((bool)start["IsEvritraDesktop"]);

            // Value<bool> behind ?. lets the wait go on while IsSearchList is missing or null.
            var scan = Until("Get-DriverScanProgress", s => s["IsSearchList"]?.Value<bool>() == true);
            Assert.Equal(100, (int)scan["Progress"]);
            Assert.Equal(new[] { "n1", "n2" }, scan["List"].Select(p => (string)p["ID"]));
            // The update add-in's reboot types are mapped: RebootRequested becomes RebootRequired,
            // and PowerOffForced becomes Shutdown.
            Assert.Equal(new[] { "RebootRequired", "Shutdown" }, scan["List"].Select(p => (string)p["RebootType"]));
            // Send is used here rather than Payload, since this payload is the plain status text
            // IDLE and not a JSON object.
            Assert.Equal("IDLE", (string)Send("Get-DriverScanStatus")["payload"]);
        }

        [Fact]
        public void DriverInstallReportsEachPackagesResult()
        {
            Payload("Start-DriverScan");
            // The install takes the packages found by a finished driver scan, so the scan is run
            // to its end first.
            Until("Get-DriverScanProgress", s => s["IsSearchList"]?.Value<bool>() == true);

            var packages = "[{\"ID\":\"n1\",\"Severity\":\"Recommended\"},{\"ID\":\"n2\",\"Severity\":\"Critical\"}]";
            Payload("Start-DriverInstall", packages);
            Payload("Start-DriverInstall", packages); // a second start while the first runs keeps its results
            var install = Until("Get-DriverInstallStatus", s => (int)s["Action"] == 3); // Done
            Assert.Equal(0, (int)install["Exception"]);
            Assert.Equal(2, (int)install["TotalCount"]);
            Assert.Equal(new[] { 5, 6 }, install["Packages"].Select(p => (int)p["Status"])); // Install_Successful, Install_Fail

            // Send again, because the answer "Wait" is plain text, not JSON.
            Assert.Equal("Wait", (string)Send("Set-DriverConfirmation", "no")["payload"]);
            Assert.Equal(6, (int)Payload("Get-DriverInstallStatus")["Exception"]); // WrongRequest until confirmed
        }

        [Fact]
        public void AnUnreadableAnswerOfTheUpdateAddinEndsTheScanAndTheInstallInAnError()
        {
            Stubs(updatesAnswer: "Timed out");
            Payload("Start-DriverScan");
            // Progress -1 marks a scan that ended in an error, and Exception 5 says which.
            Assert.Equal(5, (int)Until("Get-DriverScanProgress", s => s["Progress"]?.Value<int>() == -1)["Exception"]); // UnhandledException
            Thread.Sleep(200); // the scan's thread frees the service just after it shows its end

            Payload("Start-DriverInstall", "[{\"ID\":\"n1\",\"Severity\":\"Recommended\"}]");
            // The install is started without a scan list of its own and is expected to end in the
            // same UnhandledException.
            Assert.Equal(5, (int)Until("Get-DriverInstallStatus", s => (int)s["Exception"] != 0)["Exception"]);
        }

        [Fact]
        public void CancelsLeaveTheServicesFreeForTheNextScan()
        {
            Assert.Equal(7, (int)Payload("Cancel-SysDiag")["Exception"]); // WrongRequest: no scan runs

            Payload("Start-DriverScan");
            Payload("Cancel-DriverScan"); // may come before the search has begun
            // The wait gives the cancelled scan time to free the service before the next start.
            Thread.Sleep(500);
            Payload("Start-DriverScan");
            // Both packages, n1 and n2, are listed, so the cancel left nothing in the way of the
            // next search.
            Assert.Equal(2, Until("Get-DriverScanProgress", s => s["IsSearchList"]?.Value<bool>() == true)["List"].Count());
        }

        [Fact]
        public void DeviceInfoNamesTheMachineAndOnlyTheMakersMachinesGetDriverUpdates()
        {
            var device = Payload("Get-DeviceInfo");
            Assert.Equal(0, (int)device["Exception"]);
            Assert.Equal("20WK0012US", (string)device["Mtm"]);
            Assert.Equal("PF3K9A2X", (string)device["Sn"]);
            Assert.Equal("ThinkPad X13", (string)device["Type"]);

            Stubs(maker: "Other");
            Assert.Equal(1, (int)Payload("Get-DeviceInfo")["Exception"]); // NotEvritra
            Assert.Equal(1, (int)Payload("Start-DriverScan")["Exception"]);
        }

        [Fact]
        public void OsTroubleshootersNeedWindows()
        {
            // Windows' troubleshooter index (%windir%\diagnostics\index) is not here: the listing fails as a whole.
            var list = Send("Get-OsDiags");
            // The whole listing answers with a nonzero errorcode, so Send is used and the payload
            // is not parsed.
            Assert.NotEqual(0, (int)list["errorcode"]);
            Assert.Contains("diagnostics", (string)list["errordesc"]);

            // msdt.exe and control.exe can't be started here.
            foreach (var (command, argument) in new[] { ("Run-OsDiagById", "NetworkDiagnosticsWeb"), ("Run-OsDiagByName", "Microsoft.Troubleshooting") })
            {
                var run = Payload(command, argument);
                Assert.Equal(13, (int)run["Exception"]); // ScanFailed
                // Even a failed run still reports the machine's model from WMI.
                Assert.Equal("20WK0012US", (string)run["MTM"]);
            }
        }

        [Fact]
        public void AScanIsRefusedWhileTheOtherServiceIsBusy()
        {
            // A busy update service (status DOWNLOADING) is expected to block the hardware scan.
            Stubs(updateStatus: "DOWNLOADING");
            Assert.Equal(-3, (int)Payload("Start-SysDiag")["Exception"]); // ResourceUsage

            // This call resets the update status to IDLE and instead reports a hardware scan in
            // progress, which must block the driver scan.
            Stubs(hardwareBusy: true);
            Assert.Equal(-3, (int)Payload("Start-DriverScan")["Exception"]);
        }

        /// <summary>
        /// Both casts expect the properties to be present in the state.
        /// </summary>
        private static bool Finished(JObject sysDiag) => (bool)sysDiag["Complete"] && !(bool)sysDiag["IsRunning"];

        /// <summary>
        /// Polls once at once, then every 50 ms for up to 20 seconds. On timeout, the assertion
        /// fails with the last state in its message. A condition already true on the first answer
        /// returns without waiting.
        /// </summary>
        private JObject Until(string command, Func<JObject, bool> done)
        {
            var watch = Stopwatch.StartNew();
            var state = Payload(command);
            while (!done(state) && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
                state = Payload(command);
            }
            Assert.True(done(state), command + " did not finish: " + state);
            return state;
        }

        /// <summary>
        /// Only for commands whose payload is a JSON object; parsing plain-text payloads such as
        /// "Wait" would throw.
        /// </summary>
        private JObject Payload(string command, string payload = null)
        {
            var response = Send(command, payload);
            Assert.Equal(0, (int)response["errorcode"]);
            return JObject.Parse((string)response["payload"]);
        }

        private JObject Send(string command, string payload = null)
        {
            var request = new JObject { ["contract"] = "BrariRo", ["command"] = command, ["payload"] = payload };
            // No progress callback is given, and a null payload goes out as JSON null.
            return JObject.Parse(_addin.HandleRequest(request.ToString(), null));
        }
    }
}
