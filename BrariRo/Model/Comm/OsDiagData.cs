/*
 * Holds the result of one OS diagnostic run. MTM and SN are copied from a detect response that is
 * fetched once and shared by every instance.
 */
using System.Collections.Generic;
using BrariRo.Model.Os;
using BrariRo.PayloadTypes.DeviceService;
using BrariRo.ServiceHandlers;

namespace BrariRo.Model.Comm
{
    public class OsDiagData
    {
        /// <summary>
        /// The static initializer calls DeviceService once per application domain, so later
        /// instances reuse those same MTM and SN values.
        /// </summary>
        private static DetectResponse detectResponse = DeviceService.Instance().WrapDetectResponse();

        public OsDiagData()
        {
            MTM = detectResponse.Mtm;
            SN = detectResponse.Sn;
        }

        public ExceptionEnum Exception { get; set; }
        public List<OsDiag> OsDiags { get; set; }
        public string MTM { get; set; }
        public string SN { get; set; }
    }
}
