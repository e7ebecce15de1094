// Stand-in for the OPC UA client stack: asks a server for its endpoints and picks the secure or the unsecured one.
namespace Opc.Ua.Client
{
    public static class CoreClientUtils
    {
        public static EndpointDescription SelectEndpoint(string discoveryUrl, bool useSecurity, int operationTimeout = -1)
        {
            using (UaChannel channel = UaChannel.Connect(discoveryUrl, operationTimeout))
            {
                EndpointDescription selected = null;
                channel.Call(ServiceId.GetEndpoints, w => Codec.WriteString(w, discoveryUrl), r =>
                {
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        Codec.ReadString(r);
                        bool secure = r.ReadBoolean();
                        byte[] certificate = Codec.ReadBytes(r);
                        if (secure == useSecurity && selected == null)
                        {
                            // The server is reached by the URL the caller gave, not the one it reports.
                            selected = new EndpointDescription(discoveryUrl, secure, certificate);
                        }
                    }
                });
                if (selected == null)
                {
                    throw new ServiceResultException(StatusCodes.BadCommunicationError, "The server offers no " + (useSecurity ? "secure" : "unsecured") + " endpoint");
                }
                return selected;
            }
        }
    }
}
