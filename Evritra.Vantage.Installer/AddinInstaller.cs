/*
 * Registers and removes a per-user custom URL scheme in the Windows registry, so that opening a
 * link with that scheme launches the bridge executable in this assembly's folder. Install first
 * calls Uninstall to clear old keys, then writes the scheme values. Both methods catch every
 * exception and send it to the logging service instead of throwing.
 */
using System;
using System.ComponentModel.Composition;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities;
using RegistryUtil = Evritra.VantageService.Utilities.RegistryUtil;

namespace Evritra.Vantage.Installer
{
    [Export(typeof(IAddinInstallation))]

    public class AddinInstaller: IAddinInstallation
    {
        private const string ProgramName = "Evritra-Service-Bridge.exe";
        /// <summary>
        /// The HKEY_CURRENT_USER root name followed by the Classes path, so the scheme is
        /// registered for the current user only.
        /// </summary>
        private string ProtocolKey = Microsoft.Win32.Registry.CurrentUser.Name + @"\SOFTWARE\Classes\Evritra-Vantage-ServiceBridge";

        public void Install(string previousVersion)
        {

            try
            {
                LogUtil.Logger.Info("Install previousVersion=" + previousVersion);
                // Removes any keys left by an earlier install before the new values are written.
                Uninstall();
                
                string installPath = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName;
                
                Device.Registry.WriteValue(ProtocolKey, "URL Protocol", installPath + "\\" + ProgramName, true, RegistryUtil.RegistryValueType.RegSZ);
                Device.Registry.WriteValue(ProtocolKey, "", "EvritraVantageServiceBridge", true, RegistryUtil.RegistryValueType.RegSZ);
                Device.Registry.WriteValue(ProtocolKey + @"\DefaultIcon", "", installPath + "\\" + ProgramName + ",1", true, RegistryUtil.RegistryValueType.RegSZ);
                // Windows replaces %1 with the full URI that was opened, and the quotes keep
                // spaces in installPath intact.
                Device.Registry.WriteValue(ProtocolKey + @"\shell\open\command", "", "\"" + installPath + "\\" + ProgramName + "\" \"%1\"", true, RegistryUtil.RegistryValueType.RegSZ);
            }
            catch (Exception ex)
            {
                Common.Service.LudpService.Instance().SendLog(ex);
            }
        }

        public void Uninstall()
        {
            try
            {
                LogUtil.Logger.Info("Uninstall");
                // Subkeys are deleted deepest first, ending with the scheme key itself.
                Device.Registry.DeleteKey(ProtocolKey + @"\shell\open\command", true);
                Device.Registry.DeleteKey(ProtocolKey + @"\shell\open", true);
                Device.Registry.DeleteKey(ProtocolKey + @"\shell", true);
                Device.Registry.DeleteKey(ProtocolKey + @"\DefaultIcon", true);
                Device.Registry.DeleteKey(ProtocolKey, true);
            }
            catch (Exception ex)
            {
                Common.Service.LudpService.Instance().SendLog(ex);
            }
        }
    }
}
