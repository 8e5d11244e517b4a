/*
 * Drives the BrariRo add-in through its JSON request entry point and checks the effect on the
 * machine: the WebServerEnabled value under HKLM and the bridge processes found by name. The
 * constructor stubs the test machine, deletes the setting key and records which bridge processes
 * were already running, so Dispose kills only the bridges a test started. Every request goes
 * through Send, which packs contract, command and payload into one JSON string. Payload asserts
 * errorcode 0 and returns the payload string, and Event routes a named event through the event hub
 * contract.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Evritra.Vantage.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Vantage.Tests
{
    public class BrariRoTests : IDisposable
    {
        private const string Setting = @"SOFTWARE\Evritra\VantageService\BrariRo";
        private const string Bridge = "Evritra-Service-Bridge";
        /// <summary>
        /// Ids of bridge processes running before the test, so teardown leaves them alone.
        /// </summary>
        private readonly int[] _bridgesBefore;
        private readonly IAddin _addin;

        public BrariRoTests()
        {
            TestMachine.Stubs("{}");
            // Each test starts without a saved setting; passing false makes a missing key no
            // error.
            Registry.LocalMachine.DeleteSubKeyTree(Setting, false);
            _bridgesBefore = Bridges().Select(p => p.Id).ToArray();
            _addin = TestMachine.Export<IAddin>(typeof(BrariRo.Entry.AddinEntry));
        }

        public void Dispose()
        {
            // Kills each bridge this test started and waits for it to exit, so the next test's
            // bridge counts begin from the recorded baseline.
            foreach (var bridge in Bridges().Where(p => !_bridgesBefore.Contains(p.Id)))
            {
                bridge.Kill();
                bridge.WaitForExit();
            }
        }

        [Fact]
        public void GetStatusAppliesTheSavedSetting()
        {
            Registry.LocalMachine.CreateSubKey(Setting).SetValue("WebServerEnabled", 1);
            // Get-Status applies the saved value: with 1 the service reports running and a bridge
            // exists, and with 0 it reports stopped and no bridge remains.
            Assert.True((bool)JObject.Parse(Payload("Get-Status"))["serviceIsRunning"]);
            Assert.NotEmpty(Bridges());

            Registry.LocalMachine.CreateSubKey(Setting).SetValue("WebServerEnabled", 0);
            Assert.False((bool)JObject.Parse(Payload("Get-Status"))["serviceIsRunning"]);
            Assert.Empty(Bridges());
        }

        [Fact]
        public void EnableWebServerSavesTheSettingAndStartsTheBridge()
        {
            Assert.Equal("true", Payload("Enable-WebServer"));
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(Setting).GetValue("WebServerEnabled"));
            Assert.Single(Bridges());
            // A second enable still succeeds but must not start another bridge, so the count stays
            // at one.
            Assert.Equal("true", Payload("Enable-WebServer"));
            Assert.Single(Bridges());
        }

        [Fact]
        public void DisableWebServerSavesTheSettingAndStopsTheBridge()
        {
            Payload("Enable-WebServer");
            Assert.Equal("true", Payload("Disable-WebServer"));
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey(Setting).GetValue("WebServerEnabled"));
            Assert.Empty(Bridges());
            Assert.False((bool)JObject.Parse(Payload("Get-Status"))["serviceIsRunning"]);
        }

        [Fact]
        public void AnUnknownCommandIsNotSupported()
        {
            // Calls Send directly because Payload would fail on the nonzero code; the description
            // joins contract and command with a hyphen.
            var command = JObject.Parse(Send("BrariRo", "Nope", null));
            Assert.Equal(404, (int)command["errorcode"]);
            Assert.Equal("BrariRo-Nope is not supported", (string)command["errordesc"]);
        }

        [Fact]
        public void SessionAndUninstallEventsStartAndStopTheBridge()
        {
            Payload("Enable-WebServer");
            Event("SessionChangeEvent", "{\"SessionId\":1,\"Trigger\":\"SessionLogoff\"}");
            Assert.Empty(Bridges());
            Event("SessionChangeEvent", "{\"SessionId\":1,\"Trigger\":\"SessionLogon\"}");
            Assert.Single(Bridges());

            // An uninstall deployment event stops the bridge and removes the whole setting key,
            // not only its value.
            Event("AppxDeploymentEvent", "{\"AppxPfn\":\"Evritra.Vantage_1\",\"Trigger\":\"Uninstall\"}");
            Assert.Empty(Bridges());
            Assert.Null(Registry.LocalMachine.OpenSubKey(Setting));
        }

        private static Process[] Bridges() => Process.GetProcessesByName(Bridge);

        private string Payload(string command)
        {
            var response = JObject.Parse(Send("BrariRo", command, null));
            Assert.Equal(0, (int)response["errorcode"]);
            return (string)response["payload"];
        }

        private void Event(string name, string args)
        {
            var e = new JObject { ["Name"] = name, ["EventArgs"] = args }.ToString();
            // Events go to the event hub contract as the EventRecieved command, with the event
            // args carried as a JSON string inside the payload object.
            Assert.Equal(0, (int)JObject.Parse(Send("Evritra.Vantage.EventHub", "EventRecieved", e))["errorcode"]);
        }

        private string Send(string contract, string command, string payload)
        {
            // The second argument of HandleRequest is null in every call here.
            return _addin.HandleRequest(new JObject { ["contract"] = contract, ["command"] = command, ["payload"] = payload }.ToString(), null);
        }
    }
}
