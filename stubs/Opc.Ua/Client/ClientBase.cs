// Stand-in for the OPC UA client stack: checks that a response holds one result per request item.
using System.Collections;

namespace Opc.Ua.Client
{
    public static class ClientBase
    {
        public static void ValidateResponse(IList response, IList request)
        {
            if (response == null || request == null || response.Count != request.Count)
            {
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The response does not hold one result per request item");
            }
        }

        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, IList request)
        {
            if (response != null && response.Count > 0 && (request == null || response.Count != request.Count))
            {
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The response does not hold one diagnostic info per request item");
            }
        }
    }
}
