/*
 * Sends a request and returns its response. The request is given either as a Request object or as
 * separate contract, command and payload strings.
 */
using Evritra.VantageService.Utilities.Contract;

namespace Evritra.VantageService.Utilities.Messaging
{
    public interface IRpcClientWrapper
    {
        Response SendRequest(Request request);

        Response SendRequest(string contract, string command, string payload);
    }
}
