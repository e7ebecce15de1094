// Stand-in for the OPC UA client stack: a certificate store kept in a directory (certs/ holds the DER files, private/ the keys).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public class DirectoryCertificateStore
    {
        private string m_directory;

        internal string CertificatesDirectory
        {
            get { return Path.Combine(m_directory, "certs"); }
        }

        internal string PrivateKeysDirectory
        {
            get { return Path.Combine(m_directory, "private"); }
        }

        /// <summary>
        /// Only the %CommonApplicationData% token is replaced here, whereas the OPC UA .NET stack
        /// expands every Environment.SpecialFolder name written as %Name%.
        /// </summary>
        internal static string ExpandPath(string path)
        {
            return path.Replace("%CommonApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }

        public void Open(string location)
        {
            m_directory = ExpandPath(location);
            Directory.CreateDirectory(CertificatesDirectory);
        }

        public Task<X509Certificate2Collection> Enumerate()
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection();
            foreach (string file in CertificateFiles())
            {
                certificates.Add(new X509Certificate2(file));
            }
            return Task.FromResult(certificates);
        }

        public string GetPublicKeyFilePath(string thumbprint)
        {
            return CertificateFiles().FirstOrDefault(f => string.Equals(new X509Certificate2(f).Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes the certificate as "CN [thumbprint].der" into certs/ and returns the path.
        /// </summary>
        internal string Add(X509Certificate2 certificate)
        {
            string existing = GetPublicKeyFilePath(certificate.Thumbprint);
            if (existing != null)
            {
                return existing;
            }
            string path = Path.Combine(CertificatesDirectory, FileName(certificate) + ".der");
            File.WriteAllBytes(path, certificate.Export(X509ContentType.Cert));
            return path;
        }

        internal static string FileName(X509Certificate2 certificate)
        {
            string name = certificate.GetNameInfo(X509NameType.SimpleName, false);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name + " [" + certificate.Thumbprint + "]";
        }

        private string[] CertificateFiles()
        {
            if (!Directory.Exists(CertificatesDirectory))
            {
                return new string[0];
            }
            return Directory.GetFiles(CertificatesDirectory).Where(f => f.EndsWith(".der", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".cer", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f).ToArray();
        }
    }
}
