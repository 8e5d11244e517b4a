/*
 * Abstract base holding plain settable string properties that describe one display, such as
 * identifiers, current and preferred mode, signal type and driver; it has no behavior of its own.
 */
namespace Evritra.Vantage.Snapshot.Core.SystemInfo.Display
{
    /// <summary>
    /// Display monitor class holds DisplaySnapshot Object
    /// </summary>
    public abstract class DisplayInformation
    {
        public string Id { set; get; }

        public string Serial { set; get; }

        public string Name { set; get; }

        public string Mode { set; get; }

        public string PreferredMode { set; get; }

        public string SignalType { set; get; }

        public string InstanceName { set; get; }

        public string Driver { set; get; }
    }
}
