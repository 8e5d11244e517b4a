namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers
{
    /// <summary>
    /// Values shared by the contract handlers.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The error code of a command that failed
        /// </summary>
        public const int DefaultErrorCode = 500;
    }
}
