/*
 * ISmbInfo is available only through this factory, because the implementing class is private and
 * nested. Each call returns a new instance.
 */
namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    public interface ISmbInfo
    {
    }

    public static class SmbInfoFactory
    {
        public static ISmbInfo GenerateSmbInfo()
        {
            return new SmbInfo();
        }

        private class SmbInfo : ISmbInfo
        {
        }
    }
}
