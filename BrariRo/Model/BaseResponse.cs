/*
 * Provides the common response shape. ReturnCode and ErrorMessage start as "0" and "OK", and the
 * inherited LsbData adds two static values marked for JSON: the assembly version and which client
 * type is running.
 */
using System.Reflection;
using BrariRo.Utilities;
using Newtonsoft.Json;

namespace BrariRo.Model
{
    public class BaseResponse:LsbData
    {
        public BaseResponse()
        {
            ReturnCode = "0";
            ErrorMessage = "OK";
        }

        [JsonProperty("returnCode")]
        public string ReturnCode { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }

    public class LsbData
    {
        [JsonProperty]
        public static string LsbVersion
        {
            get
            {
                // The version is read from the executing assembly once, then cached in _lsbVersion
                // for later reads.
                if (string.IsNullOrEmpty(_lsbVersion))
                {
                    _lsbVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                return _lsbVersion;
            }
        }

        [JsonProperty]
        public static string RunVantageType
        {
            get
            {
                // Unlike the version, this is queried again from ServiceAgent on every read, and
                // the field is overwritten each time rather than used as a cache.
                _onlyCommercialVantageInstalled = ServiceAgent.Instance.OnlyCommercialVantageInstalled();
                if (_onlyCommercialVantageInstalled)
                {
                    return VantageType.Commercial.ToString();
                }
                return VantageType.Consumer.ToString();
            }
        }

        private static string _lsbVersion;
        private static bool _onlyCommercialVantageInstalled;
    }
}
