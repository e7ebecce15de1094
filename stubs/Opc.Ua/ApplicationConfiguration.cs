// Stand-in for the OPC UA client stack: the application configuration read from the program's XML file.
using System;
using System.Xml;

namespace Opc.Ua
{
    public class ApplicationConfiguration
    {
        private ApplicationConfiguration()
        {
        }

        internal string ApplicationName { get; private set; }

        internal string ApplicationUri { get; private set; }

        public SecurityConfiguration SecurityConfiguration { get; private set; }

        public CertificateValidator CertificateValidator { get; private set; }

        /// <summary>
        /// Reads the plain form: ApplicationConfiguration with ApplicationName, ApplicationUri and
        /// SecurityConfiguration holding ApplicationCertificate (StoreType, StorePath,
        /// SubjectName), TrustedPeerCertificates and RejectedCertificateStore (StoreType,
        /// StorePath). Store paths keep their %CommonApplicationData% placeholder.
        /// </summary>
        internal static ApplicationConfiguration Load(string filePath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(filePath);
            XmlElement root = document.DocumentElement;
            XmlNode security = root["SecurityConfiguration"];
            if (root.Name != "ApplicationConfiguration" || security == null)
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "Not an application configuration: " + filePath);
            }
            // Unlike the stack's asynchronous Load, which deserializes the whole configuration
            // file, this reads only the elements named above and falls back to a default name and
            // URI when they are missing.
            ApplicationConfiguration configuration = new ApplicationConfiguration();
            configuration.ApplicationName = Text(root, "ApplicationName") ?? "OpcUaClient";
            configuration.ApplicationUri = Text(root, "ApplicationUri") ?? "urn:localhost:" + configuration.ApplicationName;
            configuration.SecurityConfiguration = new SecurityConfiguration(
                Store(security, "ApplicationCertificate"),
                Store(security, "TrustedPeerCertificates"),
                Store(security, "RejectedCertificateStore"));
            configuration.CertificateValidator = new CertificateValidator();
            configuration.CertificateValidator.Update(configuration.SecurityConfiguration);
            return configuration;
        }

        private static CertificateStoreIdentifier Store(XmlNode security, string name)
        {
            XmlNode node = security[name];
            if (node == null || Text(node, "StorePath") == null)
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "Missing " + name + "/StorePath in the configuration");
            }
            return new CertificateStoreIdentifier(Text(node, "StoreType"), Text(node, "StorePath"), Text(node, "SubjectName"));
        }

        private static string Text(XmlNode parent, string name)
        {
            XmlElement element = parent[name];
            return element == null ? null : element.InnerText.Trim();
        }
    }
}
