/*
 * Tests RegistryHelper's queries and writes against HKLM keys under one root. The constructor
 * removes that root before every test, since xUnit creates a fresh class instance for each test. A
 * missing key gives null from both queries, while an existing key without values gives an empty
 * set. Hive names may be long or short, in any case and with a trailing backslash, and every value
 * kind is read back as a string.
 */
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32;
using Xunit;

namespace Evritra.Vantage.Tests
{
    public class RegistryHelperTests
    {
        private const string Root = @"SOFTWARE\Evritra\RegistryHelperTests";
        private readonly RegistryHelper _registry;

        public RegistryHelperTests()
        {
            TestMachine.Stubs("{}");
            _registry = new RegistryHelper();
            _registry.DeleteKey(@"HKLM\" + Root, true);
        }

        [Fact]
        public void MissingKeyGivesNullAndAKeyWithoutValuesGivesAnEmptySet()
        {
            Assert.Null(_registry.QueryAll(@"HKLM\" + Root + @"\Missing", true));
            Assert.Null(_registry.QueryValue(@"HKLM\" + Root + @"\Missing", "Name", true));

            Registry.LocalMachine.CreateSubKey(Root + @"\Empty").Dispose();
            Assert.Empty(_registry.QueryAll(@"HKLM\" + Root + @"\Empty", true));
            Assert.Null(_registry.QueryValue(@"HKLM\" + Root + @"\Empty", "Name", true));

            // Deleting a key whose parent is also missing must not throw.
            _registry.DeleteKey(@"HKLM\" + Root + @"\Missing\Deeper", true);
        }

        [Theory]
        [InlineData(@"HKEY_LOCAL_MACHINE\" + Root)]
        [InlineData(@"hklm\" + Root + @"\")]
        public void LongAndShortHiveNamesReachTheSameKey(string path)
        {
            _registry.WriteValue(@"HKLM\" + Root, "Name", "value", true, RegistryValueType.RegSZ);

            Assert.Equal("value", _registry.QueryValue(path, "Name", true));
            // The same value is reached with either setting of the last flag.
            Assert.Equal("value", _registry.QueryValue(path, "Name", false));
        }

        [Fact]
        public void ValueKindsAreWrittenAsAskedAndReadAsStrings()
        {
            var path = @"HKLM\" + Root;
            _registry.WriteValue(path, "Text", "a", true, RegistryValueType.String);
            _registry.WriteValue(path, "Number", 4096, true, RegistryValueType.RegDWord);
            using (var key = Registry.LocalMachine.OpenSubKey(Root, true))
            {
                Assert.Equal(RegistryValueKind.String, key.GetValueKind("Text"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Number"));
                key.SetValue("Lines", new[] { "one", "two" }, RegistryValueKind.MultiString);
                key.SetValue("Bytes", new byte[] { 1, 171 }, RegistryValueKind.Binary);
            }

            // A DWORD reads back as its decimal text, a multi-string as its lines joined by \n,
            // and binary data as hyphen-separated hex byte pairs.
            var all = _registry.QueryAll(path, true);
            Assert.Equal("a", all["Text"]);
            Assert.Equal("4096", all["Number"]);
            Assert.Equal("one\ntwo", all["Lines"]);
            Assert.Equal("01-AB", all["Bytes"]);
        }
    }
}
