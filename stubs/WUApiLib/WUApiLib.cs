// Stand-in for the Windows Update Agent's COM API (wuapi.dll, through its interop assembly WUApiLib), with only the
// members the code calls. It answers from the "windowsUpdate" section of the stand-in file:
//   "windowsUpdate": { "lastSearchSuccessDate": "2024-05-02T09:30:00" }
// where a missing or null date means that the agent has never searched. With no such section the agent is not
// there, and creating AutomaticUpdatesClass fails as the COM activation does.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Evritra.Stubs;

namespace WUApiLib
{
    public class AutomaticUpdatesClass
    {
        public AutomaticUpdatesClass()
        {
            var section = StubsFile.Section("windowsUpdate") ?? throw new COMException("Class not registered", unchecked((int)0x80040154));
            var date = (string)section["lastSearchSuccessDate"];
            Results = new AutomaticUpdatesResults { LastSearchSuccessDate = date == null ? null : (object)DateTime.Parse(date, CultureInfo.InvariantCulture) };
        }

        public AutomaticUpdatesResults Results { get; }
    }

    public class AutomaticUpdatesResults
    {
        /// <summary>A DateTime, or null when the agent has never searched.</summary>
        public object LastSearchSuccessDate { get; internal set; }
    }
}
