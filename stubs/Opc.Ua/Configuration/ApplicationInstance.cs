// Stand-in for the OPC UA client stack: loads the application configuration and makes sure the application has its
// own certificate (a self-signed one is made with BouncyCastle and kept in the own store, and trusted, when there is none).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
        public ApplicationType ApplicationType { get; set; }

        public string ConfigSectionName { get; set; }

        public ApplicationConfiguration ApplicationConfiguration { get; set; }

        public Task<ApplicationConfiguration> LoadApplicationConfiguration(string filePath, bool silent)
        {
            return Run(() =>
            {
                ApplicationConfiguration = ApplicationConfiguration.Load(filePath);
                ApplicationConfiguration.SecurityConfiguration.TrustedPeerCertificates.OpenStore();
                ApplicationConfiguration.SecurityConfiguration.RejectedCertificateStore.OpenStore();
                return ApplicationConfiguration;
            });
        }

        /// <summary>
        /// Uses the own store's certificate with the configured subject and its private key
        /// (private/*.pfx); makes, stores and uses a new self-signed one when there is none.
        /// </summary>
        public Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize)
        {
            return Run(() =>
            {
                CertificateStoreIdentifier own = ApplicationConfiguration.SecurityConfiguration.ApplicationCertificate;
                DirectoryCertificateStore store = own.OpenStore();
                string subjectName = own.SubjectName ?? "CN=" + ApplicationConfiguration.ApplicationName;
                X509Certificate2 certificate = FindOwnCertificate(store, subjectName);
                if (certificate == null)
                {
                    byte[] pfx;
                    X509Certificate2 created = CertificateFactory.CreateSelfSigned(subjectName, ApplicationConfiguration.ApplicationUri, Math.Max((int)minimumKeySize, 2048), out pfx);
                    Directory.CreateDirectory(store.PrivateKeysDirectory);
                    File.WriteAllBytes(KeyFile(store, created), pfx);
                    store.Add(created);
                    // A self-signed application certificate is its own issuer: it is trusted as a peer too.
                    ApplicationConfiguration.SecurityConfiguration.TrustedPeerCertificates.OpenStore().Add(created);
                    certificate = FindOwnCertificate(store, subjectName) ?? created;
                    Utils.Trace("Created the application certificate " + created.Subject);
                }
                own.Certificate = certificate;
                return true;
            });
        }

        /// <summary>
        /// Runs the work synchronously; a failure gives a faulted task with a ServiceResultException.
        /// </summary>
        private static Task<T> Run<T>(Func<T> work)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            try
            {
                result.SetResult(work());
            }
            catch (Exception e)
            {
                result.SetException(new ServiceResultException(e, StatusCodes.BadConfigurationError));
            }
            return result.Task;
        }

        private static X509Certificate2 FindOwnCertificate(DirectoryCertificateStore store, string subjectName)
        {
            foreach (X509Certificate2 candidate in store.Enumerate().Result)
            {
                if (SameSubject(candidate.Subject, subjectName) && File.Exists(KeyFile(store, candidate)))
                {
                    return new X509Certificate2(KeyFile(store, candidate), string.Empty, X509KeyStorageFlags.Exportable);
                }
            }
            return null;
        }

        private static string KeyFile(DirectoryCertificateStore store, X509Certificate2 certificate)
        {
            return Path.Combine(store.PrivateKeysDirectory, DirectoryCertificateStore.FileName(certificate) + ".pfx");
        }

        private static bool SameSubject(string a, string b)
        {
            Func<string, string> normal = s => string.Join(",", (s ?? string.Empty).Split(',').Select(p => p.Trim()).OrderBy(p => p));
            return normal(a) == normal(b);
        }
    }
}
