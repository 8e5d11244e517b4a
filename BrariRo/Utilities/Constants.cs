namespace BrariRo.Utilities
{
    public static class Constants
    {
        /// <summary>
        /// An unvalued member added after LockFail would get 409.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>A command did not get ServiceAgent.Locker within its wait.</summary>
            LockFail = 408
        }
    }
}
