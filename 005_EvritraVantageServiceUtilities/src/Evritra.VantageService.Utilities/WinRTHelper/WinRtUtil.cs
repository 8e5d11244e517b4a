using System;
using System.Diagnostics;
using System.Threading;
using Windows.Foundation;

namespace Evritra.VantageService.Utilities.WinRTHelper
{
    public static class WinRtUtil
    {
        /// <summary>Whether Windows runs in S mode (its code integrity policy is on).</summary>
        public static bool IsSmode()
        {
            try
            {
                return Windows.System.Profile.WindowsIntegrityPolicy.IsEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Waits for the operation and returns its result; -1 waits without a limit.</summary>
        public static T Result<T>(this IAsyncOperation<T> operation, int timeoutMilliseconds)
        {
            var clock = Stopwatch.StartNew();
            while (operation.Status == AsyncStatus.Started)
            {
                if (timeoutMilliseconds >= 0 && clock.ElapsedMilliseconds > timeoutMilliseconds)
                    throw new TimeoutException("The WinRT operation did not complete in " + timeoutMilliseconds + " ms");
                Thread.Sleep(10);
            }
            return operation.GetResults();
        }
    }
}
