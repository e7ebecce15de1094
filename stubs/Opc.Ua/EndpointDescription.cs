// Stand-in for the OPC UA client stack: one endpoint a server offers (URL, unsecured or secure, server certificate).
namespace Opc.Ua
{
    public class EndpointDescription
    {
        internal EndpointDescription(string endpointUrl, bool secure, byte[] serverCertificate)
        {
            EndpointUrl = endpointUrl;
            Secure = secure;
            ServerCertificate = serverCertificate;
        }

        internal string EndpointUrl { get; private set; }

        internal bool Secure { get; private set; }

        internal byte[] ServerCertificate { get; private set; }
    }
}
