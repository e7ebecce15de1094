// Stand-in for the OPC UA client stack: checks a server certificate against the trusted store; an untrusted one goes to the rejected store.
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public class CertificateValidator
    {
        private SecurityConfiguration m_configuration;

        internal CertificateValidator()
        {
        }

        public Task Update(SecurityConfiguration securityConfiguration)
        {
            m_configuration = securityConfiguration;
            return Task.FromResult(0);
        }

        internal void Validate(byte[] certificateData)
        {
            if (certificateData == null || certificateData.Length == 0)
            {
                throw new ServiceResultException(StatusCodes.BadCertificateUntrusted, "The server sent no certificate");
            }
            X509Certificate2 certificate = new X509Certificate2(certificateData);
            X509Certificate2Collection trusted = m_configuration.TrustedPeerCertificates.GetCertificates().Result;
            // Trust here is only a thumbprint match against the trusted store, whereas the stack's
            // validator also checks validity dates and the certificate chain.
            if (trusted.Cast<X509Certificate2>().Any(c => c.Thumbprint == certificate.Thumbprint))
            {
                return;
            }
            m_configuration.RejectedCertificateStore.OpenStore().Add(certificate);
            Utils.Trace("Certificate rejected: " + certificate.Subject);
            throw new ServiceResultException(StatusCodes.BadCertificateUntrusted, "Certificate is not trusted: " + certificate.Subject + " [" + certificate.Thumbprint + "]");
        }
    }
}
