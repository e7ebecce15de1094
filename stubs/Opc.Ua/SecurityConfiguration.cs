// Stand-in for the OPC UA client stack: the security part of the configuration (own certificate, trusted and rejected stores).
namespace Opc.Ua
{
    public class SecurityConfiguration
    {
        /// <summary>
        /// Stores set only here; the library's properties have public setters.
        /// </summary>
        internal SecurityConfiguration(CertificateStoreIdentifier applicationCertificate, CertificateStoreIdentifier trustedPeerCertificates, CertificateStoreIdentifier rejectedCertificateStore)
        {
            ApplicationCertificate = applicationCertificate;
            TrustedPeerCertificates = trustedPeerCertificates;
            RejectedCertificateStore = rejectedCertificateStore;
            RejectSHA1SignedCertificates = true;
            MinimumCertificateKeySize = 2048;
        }

        public bool RejectSHA1SignedCertificates { get; set; }

        public ushort MinimumCertificateKeySize { get; set; }

        public CertificateStoreIdentifier ApplicationCertificate { get; private set; }

        public CertificateStoreIdentifier TrustedPeerCertificates { get; private set; }

        public CertificateStoreIdentifier RejectedCertificateStore { get; private set; }
    }
}
