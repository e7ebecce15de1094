// Stand-in for the OPC UA client stack: a configured certificate store (a directory) and, for the own store, the certificate in use.
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public class CertificateStoreIdentifier
    {
        internal CertificateStoreIdentifier(string storeType, string storePath, string subjectName)
        {
            StoreType = storeType;
            StorePath = storePath;
            SubjectName = subjectName;
        }

        internal string StoreType { get; private set; }

        internal string SubjectName { get; private set; }

        public string StorePath { get; set; }

        public X509Certificate2 Certificate { get; set; }

        public DirectoryCertificateStore OpenStore()
        {
            DirectoryCertificateStore store = new DirectoryCertificateStore();
            store.Open(StorePath);
            return store;
        }

        public Task<X509Certificate2Collection> GetCertificates()
        {
            return OpenStore().Enumerate();
        }
    }
}
