/*
 * Exercises JsonLogicProcessor on rules, with data given either as a dictionary or as an anonymous
 * object. The device rules read tags, plain strings and three detector objects from that data, and
 * one rule reads a registry value that the test writes first through RegistryHelper. Theory cases
 * fix the behaviour of the generic operators. The last tests cover the IsTruthy and GetValueByName
 * extensions directly.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Jsonlogic;
using Evritra.VantageService.Utilities.Jsonlogic.Model.VersionUtil;
using Evritra.VantageService.Utilities.Jsonlogic.Model.WMI;
using Evritra.VantageService.Utilities.RegistryUtil;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Vantage.Tests
{
    public class JsonLogicTests
    {
        private static readonly JsonLogicProcessor Processor = new JsonLogicProcessor();

        private static object Eval(string rule, object data = null) => Processor.Evaluate(JToken.Parse(rule), data);

        /// <summary>
        /// One object serves as all three detectors. Each one answers only its single known input
        /// and returns null otherwise, which the rules see as absent.
        /// </summary>
        private class Detectors : IAppVersionDetector, IPnpDeviceDetector, IWmiPropertyDetector
        {
            public string DetectVersion(string appId) => appId == "Evritra.Companion" ? "10.2.3" : null;

            public string DetectPnpDevice(string name, string path) => name == "Camera" ? "Integrated Camera" : null;

            public string DetectWmiProperty(string name, string path) => path == "Win32_Battery" && name == "Chemistry" ? "6" : null;
        }

        [Fact]
        public void ARuleIsEvaluatedAgainstTheDeviceContext()
        {
            TestMachine.Stubs("{}");
            // The Registry.Key clause reads this value back through a path written with forward
            // slashes and the choices Home|pro, so a pipe separates alternatives and their letter
            // case does not matter.
            new RegistryHelper().WriteValue(@"HKLM\SOFTWARE\Evritra\JsonLogicTests", "Edition", "Pro", true, RegistryValueType.String);
            var detectors = new Detectors();
            var context = new Dictionary<string, object>
            {
                ["DeviceTags"] = new Dictionary<string, string> { ["System.Os.OobeWeek"] = "false", ["System.Camera.Installed"] = "true" },
                ["Family"] = "ThinkPad X1 Carbon",
                ["OS"] = "WIN10",
                ["OsVersion"] = "10.0.19045.3803",
                ["Processor"] = "Intel(R) Core(TM) i7-1185G7",
                ["AppVersionDetector"] = detectors,
                ["PnpDeviceDetector"] = detectors,
                ["WmiPropertyDetector"] = detectors
            };
            // Every clause must hold. ThinkPad X1* matches the family by prefix, i7 is found
            // inside the processor name, OS build 10.0.19045.3803 is at least 10.0.19041 and
            // Companion 10.2.3 is above 10.1. One detected app out of the two listed is enough,
            // and the WMI value 6 is one of 6|2.
            const string rule = @"{ ""and"": [
                { ""DeviceTags.Any"": [""System.Camera.Installed""] },
                { ""DeviceTags.Value"": { ""operator"": ""=="", ""key"": ""System.Os.OobeWeek"", ""value"": ""false"" } },
                { ""Families.Any"": [""ThinkPad X1*"", ""Yoga*""] },
                { ""OperationSystems.Any"": [""WIN10"", ""WIN11""] },
                { ""OperationSystem.Version"": { ""operator"": "">="", ""key"": ""Windows"", ""value"": ""10.0.19041"" } },
                { ""Processors.Any"": [""i7"", ""i9""] },
                { ""InstalledApps.Any"": [""Evritra.Other"", ""Evritra.Companion""] },
                { ""InstalledApp.Version"": { ""operator"": "">"", ""key"": ""Evritra.Companion"", ""value"": ""10.1"" } },
                { ""PnP.Device"": { ""Name"": ""Camera"", ""Path"": ""Win32_PnPEntity"", ""Value"": ""*"" } },
                { ""WMI.Property"": { ""Name"": ""Chemistry"", ""Path"": ""Win32_Battery"", ""Value"": ""6|2"" } },
                { ""Registry.Key"": { ""Name"": ""Edition"", ""Path"": ""HKLM/SOFTWARE/Evritra/JsonLogicTests"", ""Value"": ""Home|pro"" } } ] }";

            Assert.Equal(true, Eval(rule, context));
            // Replacing the i7 and i9 choices with Ryzen makes that single clause fail, and with
            // it the whole and.
            Assert.Equal(false, Eval(rule.Replace(@"""i7"", ""i9""", @"""Ryzen""" ), context));
            // All needs every app to be detected, and the detector returns null for Evritra.Other.
            Assert.Equal(false, Eval(@"{ ""InstalledApps.All"": [""Evritra.Other"", ""Evritra.Companion""] }", context));
            Assert.Equal(false, Eval(@"{ ""PnP.Device"": { ""Name"": ""Fingerprint"", ""Path"": ""Win32_PnPEntity"", ""Value"": ""*"" } }", context));
            Assert.Equal(false, Eval(@"{ ""Registry.Key"": { ""Name"": ""*"", ""Path"": ""HKLM\\SOFTWARE\\Evritra\\Missing"", ""Value"": ""*"" } }", context));
        }

        [Fact]
        public void ADateInAValueRuleIsComparedAsItsText()
        {
            // The rule is built as a JObject rather than parsed, so the date stays a string token.
            // The context is an anonymous object, read through its member.
            var rule = new JObject { ["DeviceTags.Value"] = new JObject { ["operator"] = "==", ["key"] = "Vantage.ShipDate", ["value"] = "2026-01-01T10:00:00+02:00" } };
            var context = new { DeviceTags = new Dictionary<string, string> { ["Vantage.ShipDate"] = "2026-01-01T10:00:00+02:00" } };

            Assert.Equal(true, Processor.Evaluate(rule, context));
        }

        /// <summary>
        /// Strings compare without case, and dotted numbers compare as versions, so 19045 beats
        /// 9200. A &lt; with three operands is a between test. A trailing * matches a prefix from
        /// the start only and treats ( literally. Match tries each regex, also ignoring case, so X1
        /// meets x\d$. Empty arrays are false, and all over an empty array is false. Var with a
        /// default yields that default.
        /// </summary>
        [Theory]
        [InlineData(@"{""=="":[1, 1.0]}", true)]
        [InlineData(@"{""!="":[""a"", ""A""]}", false)]
        [InlineData(@"{""<"":[1, 5, 3]}", false)]
        [InlineData(@"{""<"":[1, 3, 5]}", true)]
        [InlineData(@"{"">"":[""10.0.19045"", ""10.0.9200""]}", true)]
        [InlineData(@"{""=="":[""ThinkPad X13"", ""thinkpad*""]}", true)]
        [InlineData(@"{""=="":[""My ThinkPad X13"", ""ThinkPad*""]}", false)]
        [InlineData(@"{""=="":[""X1 (Gen 9)"", ""X1 (Gen*""]}", true)]
        [InlineData(@"{""=="":[true, 1]}", true)]
        [InlineData(@"{"">"":[""2026-01-02T00:00:00"", ""2026-01-01T08:00:00""]}", true)]
        [InlineData(@"{""in"":[""Pad"", ""ThinkPad""]}", true)]
        [InlineData(@"{""in"":[""b"", [""a"", ""b""]]}", true)]
        [InlineData(@"{""in"":[[""a"", ""c""], [""a"", ""b""]]}", false)]
        [InlineData(@"{""match"":[""ThinkPad X1"", [""^Yoga"", ""x\\d$""]]}", true)]
        [InlineData(@"{""or"":[0, """", {""!"":[[]]}]}", true)]
        [InlineData(@"{""and"":[1, ""a"", []]}", false)]
        [InlineData(@"{""some"":[[1, 5], {"">"":[{""var"":""""}, 3]}]}", true)]
        [InlineData(@"{""all"":[[1, 5], {"">"":[{""var"":""""}, 3]}]}", false)]
        [InlineData(@"{""all"":[[], true]}", false)]
        [InlineData(@"{""=="":[{""var"":[""missing"", ""fallback""]}, ""fallback""]}", true)]
        public void OperatorsFollowJsonLogic(string rule, bool expected)
        {
            Assert.Equal(expected, Eval(rule, new Dictionary<string, object>()));
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData(0L, false)]
        [InlineData("", false)]
        [InlineData(false, false)]
        [InlineData(2L, true)]
        [InlineData("0", true)]
        public void TruthinessFollowsJsonLogic(object value, bool expected)
        {
            // IsTruthy is called as an extension method, so the null case reaches it instead of
            // throwing. The string "0" counts as true, unlike the number 0.
            Assert.Equal(expected, value.IsTruthy());
        }

        [Fact]
        public void EmptyCollectionsAreFalse()
        {
            Assert.False(new object[0].IsTruthy());
            // A dictionary with one entry is true even though that entry's value is empty.
            Assert.True(new Dictionary<string, string> { ["a"] = "" }.IsTruthy());
        }

        [Fact]
        public void PathsWalkDictionariesJsonAndMembersAndDottedKeysWin()
        {
            var data = new Dictionary<string, object>
            {
                ["DeviceTags"] = new Dictionary<string, string> { ["System.Os.OobeWeek"] = "true" },
                ["Machine"] = new { Os = new { Name = "Windows 10 Pro" } },
                ["Json"] = JObject.Parse(@"{""Display"":{""Width"":1920}}")
            };

            // The dotted key System.Os.OobeWeek is found whole inside DeviceTags rather than split
            // at each dot.
            Assert.Equal("true", data.GetValueByName("DeviceTags.System.Os.OobeWeek"));
            // Member names and JSON property names match regardless of case, and a JSON number
            // comes back as a long.
            Assert.Equal("Windows 10 Pro", data.GetValueByName("Machine.os.NAME"));
            Assert.Equal(1920L, data.GetValueByName("Json.display.Width"));
            // A step past a missing member, or a missing top-level name, yields null rather than
            // an exception.
            Assert.Null(data.GetValueByName("Machine.Os.Missing.Deeper"));
            Assert.Null(data.GetValueByName("Missing"));
        }
    }
}
