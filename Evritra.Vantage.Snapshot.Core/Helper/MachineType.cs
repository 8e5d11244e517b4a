namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// MachineType. This class provide the different type of machines
    /// </summary>
    public static class MachineType
    {
        /// <summary>
        /// "THINK" string value.
        /// </summary>
        public const string Think = "THINK";

        /// <summary>
        /// "THINKPAD" string value.
        /// </summary>
        public const string ThinkPad = "THINKPAD";

        /// <summary>
        /// "IDEAPAD" string value.
        /// </summary>
        public const string IdeaPad = "IDEAPAD";

        /// <summary>
        /// "LENOVOCONSUMER" string value.
        /// </summary>
        public const string Idea = "LENOVOCONSUMER";

        /// <summary>
        /// "RESERVED" string value.
        /// </summary>
        public const string Reserved = "RESERVED";
    }
}
