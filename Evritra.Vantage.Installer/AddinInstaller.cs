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
        private const string name = "Evritra-Service-Bridge.exe";
        private string LSBTerms = Microsoft.Win32.Registry.CurrentUser.Name + @"\SOFTWARE\Classes\Evritra-Vantage-ServiceBridge";

        public void Install(string previousVersion)
        {

            try
            {
                LogUtil.Logger.Info("Install previousVersion=" + previousVersion);
                Uninstall();
                
                string installPath = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName;
                
                Device.Registry.WriteValue(LSBTerms, "URL Protocol", installPath + "\\" + name, true, RegistryUtil.RegistryValueType.RegSZ);
                Device.Registry.WriteValue(LSBTerms, "", "EvritraVantageServiceBridge", true, RegistryUtil.RegistryValueType.RegSZ);
                Device.Registry.WriteValue(LSBTerms + @"\DefaultIcon", "", installPath + "\\" + name + ",1", true, RegistryUtil.RegistryValueType.RegSZ);
                Device.Registry.WriteValue(LSBTerms + @"\shell\open\command", "", "\"" + installPath + "\\" + name + "\" \"%1\"", true, RegistryUtil.RegistryValueType.RegSZ);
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
                Device.Registry.DeleteKey(LSBTerms + @"\shell\open\command", true);
                Device.Registry.DeleteKey(LSBTerms + @"\shell\open", true);
                Device.Registry.DeleteKey(LSBTerms + @"\shell", true);
                Device.Registry.DeleteKey(LSBTerms + @"\DefaultIcon", true);
                Device.Registry.DeleteKey(LSBTerms, true);
            }
            catch (Exception ex)
            {
                Common.Service.LudpService.Instance().SendLog(ex);
            }
        }
    }
}
