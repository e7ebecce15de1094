using System;
using System.IO;
using Opc.Ua;
using Opc.Ua.Configuration;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// The program's configuration file with its certificate stores moved into a temporary folder,
    /// loaded and checked as Program.Main does it.
    /// </summary>
    public sealed class TemporaryStores : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cwopcua-" + Guid.NewGuid().ToString("N"));
        public readonly ApplicationConfiguration Configuration;

        public TemporaryStores()
        {
            Directory.CreateDirectory(Folder);
            string file = Path.Combine(Folder, "BridaNix.CwOpcUaEndpoint.Config.xml");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(MonoProcess.BinDir, "BridaNix.CwOpcUaEndpoint.Config.xml"))
                .Replace("%CommonApplicationData%/BridaNix/CwOpcUaEndpoint", Folder));
            var application = new ApplicationInstance { ApplicationType = ApplicationType.Client, ConfigSectionName = "BridaNix.CwOpcUaEndpoint" };
            application.LoadApplicationConfiguration(file, false).Wait();
            Configuration = application.ApplicationConfiguration;
            Configuration.CertificateValidator.Update(Configuration.SecurityConfiguration).Wait();
            application.CheckApplicationInstanceCertificate(false, 0).Wait();
        }

        /// <summary>
        /// The certificate files of one store: "own", "trusted" or "rejected".
        /// </summary>
        public string[] Files(string store)
        {
            string certs = Path.Combine(Folder, "pki", store, "certs");
            return Directory.Exists(certs) ? Directory.GetFiles(certs) : new string[0];
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
