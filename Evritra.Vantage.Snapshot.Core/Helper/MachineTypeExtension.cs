namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// MachineTypeExtension. This class provides the different extension types
    /// </summary>
    public static class MachineTypeExtension
    {
        /// <summary>
        /// "THINKPADEDGE" string value.
        /// </summary>
        public const string ThinkPadEdge = "THINKPADEDGE";

        /// <summary>
        /// "IDEAPAD" string value.
        /// </summary>
        public const string IdeaPad = "IDEAPAD";
    }
}
