/*
 * Reports the version of the assembly that holds this code, as text built by Version(). Handle
 * returns the bare version string as the payload, while HandleV2 wraps it in an
 * AddinVersionResponse and serializes it with ToJson. Both turn an exception into the default
 * error code with a small JSON object that carries the exception message.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.GetAddinVersionCommand
{
    [DataContract]
    public class AddinVersionResponse
    {
        /// <summary>
        /// The DataMember name gives the property the key "version" for serializers that honor
        /// data-contract attributes.
        /// </summary>
        [DataMember(Name = "version")]
        public string Version { get; set; }
    }

    public class GetAddinVersionCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                return new Response { Payload = Version() };
            }
            catch (Exception ex)
            {
                JObject errorDetails = new JObject
                {
                    { "Message", ex.Message }
                };

                // Handle also passes the exception to the ErrorHandler singleton before building
                // the error response.
                ErrorHandler.GetInstance().Handle(ex);

                return new Response { ErrorCode = Constants.DefaultErrorCode, ErrorDesc = errorDetails.ToString() };
            }
        }
        public static Response HandleV2(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var addinVersionResponse = new AddinVersionResponse
                {
                    Version = Version()
                };

                return new Response { Payload = addinVersionResponse.ToJson() };
            }
            catch (Exception ex)
            {
                JObject errorDetails = new JObject
                {
                    { "Message", ex.Message }
                };

                return new Response { ErrorCode = Constants.DefaultErrorCode, ErrorDesc = errorDetails.ToString() };
            }
        }

        private static string Version()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }
    }
}
