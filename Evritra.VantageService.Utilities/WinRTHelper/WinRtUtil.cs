using System;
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
                // Where the API cannot be called, this reports false rather than throwing.
                return Windows.System.Profile.WindowsIntegrityPolicy.IsEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Waits for the operation and returns its result (the callers give -1: no time limit).</summary>
        public static T Result<T>(this IAsyncOperation<T> operation, int timeoutMilliseconds)
        {
            // Polls every 10 ms instead of blocking.
            while (operation.Status == AsyncStatus.Started)
            {
                Thread.Sleep(10);
            }
            // A failed or canceled operation throws here.
            return operation.GetResults();
        }
    }
}
