// Stand-in for the WinRT types (Windows.*) that Evritra.VantageService.Utilities calls. It answers from the
// "winrt" section of the stand-in file: { "languages": [..], "sMode": bool, "touchPresent": n,
// "devices": { "<DeviceClass name, or a selector such as Battery>": [device names] } }.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evritra.Stubs;
using Newtonsoft.Json.Linq;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started,
        Completed
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }

        TResult GetResults();
    }

    internal sealed class CompletedOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult _result;

        public CompletedOperation(TResult result)
        {
            _result = result;
        }

        public AsyncStatus Status => AsyncStatus.Completed;

        public TResult GetResults() => _result;
    }

    internal static class WinRt
    {
        public static JToken Answer(string name) => StubsFile.Section("winrt")?[name];
    }
}

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        public static IReadOnlyList<string> Languages =>
            (Foundation.WinRt.Answer("languages")?.Values<string>() ?? Enumerable.Empty<string>()).ToList();
    }
}

namespace Windows.System.Profile
{
    public static class WindowsIntegrityPolicy
    {
        public static bool IsEnabled => (bool?)Foundation.WinRt.Answer("sMode") ?? false;
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass
    {
        AudioCapture,
        VideoCapture
    }

    public sealed class DeviceInformation
    {
        public static Foundation.IAsyncOperation<DeviceInformationCollection> FindAllAsync(DeviceClass deviceClass) =>
            FindAllAsync(deviceClass.ToString());

        public static Foundation.IAsyncOperation<DeviceInformationCollection> FindAllAsync(string selector)
        {
            var names = Foundation.WinRt.Answer("devices")?[selector]?.Values<string>() ?? Enumerable.Empty<string>();
            var devices = names.Select(name => new DeviceInformation()).ToList();
            // The operation comes back already Completed, and each DeviceInformation is blank, so
            // the names only count the devices; WinRT's FindAllAsync completes asynchronously and
            // fills in each device's name and id.
            return new Foundation.CompletedOperation<DeviceInformationCollection>(new DeviceInformationCollection(devices));
        }
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> devices) : base(devices)
        {
        }
    }
}

namespace Windows.Devices.Power
{
    public sealed class Battery
    {
        public static string GetDeviceSelector() => nameof(Battery);
    }
}

namespace Windows.Devices.Input
{
    public class TouchCapabilities
    {
        public int TouchPresent => (int?)Foundation.WinRt.Answer("touchPresent") ?? 0;
    }
}
