/*
 * Installs the add-in through the IAddinInstallation that TestMachine exports for AddinInstaller,
 * then checks the URL protocol keys it writes under the current user's classes. After that it
 * uninstalls and expects the whole protocol key to be gone.
 */
using Evritra.Vantage.Addin;
using Evritra.Vantage.Installer;
using Microsoft.Win32;
using Xunit;

namespace Evritra.Vantage.Tests
{
    public class InstallerTests
    {
        private const string Protocol = @"SOFTWARE\Classes\Evritra-Vantage-ServiceBridge";

        [Fact]
        public void InstallRegistersTheBridgeProtocolAndUninstallRemovesIt()
        {
            TestMachine.Stubs("{}");
            var installation = TestMachine.Export<IAddinInstallation>(typeof(AddinInstaller));

            installation.Install("1.0.0");
            using (var key = Registry.CurrentUser.OpenSubKey(Protocol))
            using (var command = Registry.CurrentUser.OpenSubKey(Protocol + @"\shell\open\command"))
            using (var icon = Registry.CurrentUser.OpenSubKey(Protocol + @"\DefaultIcon"))
            {
                // The open command quotes the bridge executable and passes the launched URL as
                // "%1". The icon uses resource index 1 of the same executable.
                Assert.Equal("EvritraVantageServiceBridge", key.GetValue(""));
                Assert.EndsWith("Evritra-Service-Bridge.exe", (string)key.GetValue("URL Protocol"));
                Assert.EndsWith("Evritra-Service-Bridge.exe\" \"%1\"", (string)command.GetValue(""));
                Assert.EndsWith("Evritra-Service-Bridge.exe,1", (string)icon.GetValue(""));
            }

            installation.Uninstall();
            Assert.Null(Registry.CurrentUser.OpenSubKey(Protocol));
        }
    }
}
