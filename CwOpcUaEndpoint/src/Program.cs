/*
 * Starts the program as an OPC UA client: it loads the configuration from an XML file beside the
 * executable, relaxes two certificate rules, checks the instance certificate, and then picks a
 * mode from the arguments. The modes are a certificate form, a configuration form, or a WCF
 * service host that writes its port to the current user's registry and runs a message loop. The
 * two enums give fixed numbers and lower-case text names for directions and value types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;
using Opc.Ua;
using Opc.Ua.Configuration;

namespace CwOpcUaEndpoint
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int Language = 1029;

            // Both calls must come before any form is created, and
            // SetCompatibleTextRenderingDefault throws otherwise.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ApplicationInstance application = new ApplicationInstance
            {
                ApplicationType = ApplicationType.Client,
                ConfigSectionName = "BridaNix.CwOpcUaEndpoint"
            };

            // load the application configuration.
            string executableDirectoryName = Path.GetDirectoryName(Application.ExecutablePath);
            string ConfigFilePath = Path.Combine(executableDirectoryName, "BridaNix.CwOpcUaEndpoint.Config.xml");
            // Wait blocks until loading finishes, so every later line sees the loaded
            // configuration; the file must sit in the executable's folder.
            application.LoadApplicationConfiguration(ConfigFilePath, false).Wait();
            ApplicationConfiguration applicationConfiguration = application.ApplicationConfiguration;

            // check the application certificate.
            applicationConfiguration.SecurityConfiguration.RejectSHA1SignedCertificates = false;
            applicationConfiguration.SecurityConfiguration.MinimumCertificateKeySize = 1024;
            // The two relaxed settings above reach certificate checking only through this Update,
            // so it has to run after them and before the instance certificate check.
            applicationConfiguration.CertificateValidator.Update(applicationConfiguration.SecurityConfiguration).Wait();
            application.CheckApplicationInstanceCertificate(false, 0).Wait();

            // 0x409 equals 1033, the value given to both forms; the service branch sets Language
            // again from its own argument.
            Language = 0x409;
            // Branch order decides the mode. "cert" first wins whatever follows. Zero or one
            // argument, or two with "/dmf:" first, opens configuration, so a lone "endpoint_X"
            // also opens configuration. Only the remaining cases reach the service test.
            if ((args.Count() >= 1) && (args[0] == "cert"))
            {
                // Pass culture of language
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");

                // Show certificate window
                Application.Run(new Certificates(application.ApplicationConfiguration, Language));
            }
            else if ((args.Count() <= 1) || ((args.Count() == 2) && (args[0].StartsWith("/dmf:"))))
            {
                // Pass culture of language
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");

                // The file is args[0], or args[1] without its "/par:" prefix
                string Param = "";
                // With no arguments Param stays empty.
                if (args.Count() == 1)
                {
                    Param = args[0];
                }
                else if (args.Count() == 2)
                {
                    Param = args[1];
                    // Five characters are the "/par:" prefix, so "/par:plant.xml" becomes
                    // "plant.xml"; without the prefix args[1] is kept whole.
                    if (Param.StartsWith("/par:")) Param = Param.Remove(0, 5);
                }
                Application.Run(new Config(Param, application.ApplicationConfiguration, Language));
            }
            else if ((args.Count() >= 1) && (args[0].StartsWith("endpoint_")))
            {
                // Starts as a service (args[1] is the language)
                ServiceHost host = new ServiceHost(typeof(CW_WCF.CwOpcService));
                // If Open throws, the message is shown with args[0] as caption, the host is
                // aborted and the program ends without writing to the registry.
                try
                {
                    host.Open();
                }
                catch (Exception ex)
                {
                    // Without an open host there is no port to register: say why and end.
                    MessageBox.Show(ex.Message, args[0], MessageBoxButtons.OK, MessageBoxIcon.Error);
                    host.Abort();
                    return;
                }
                // Pass language
                int requestedLanguage = 0;
                try
                {
                    // This branch always has at least two arguments. A non-numeric args[1] makes
                    // Parse throw, the empty catch leaves 0, and 0 ends up as English.
                    requestedLanguage = int.Parse(args[1]);
                }
                catch { }
                // Only 1029 selects the "cs" culture; every other value, including a failed parse,
                // gives "en" and 1033.
                if (requestedLanguage == 1029)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("cs");
                    Language = 1029;
                }
                else
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
                    Language = 1033;
                }
                // The endpoint is stored on a static member of the service type after the host is
                // open, carrying the chosen language.
                CW_WCF.CwOpcService.CallCwOpc = new Endpoint(application.ApplicationConfiguration) { Language = Language };
                // With no channel dispatchers, nothing is registered, no loop runs and the host
                // closes at once.
                if (host.ChannelDispatchers.Count > 0 && args.Count() > 0)
                {
                    // Only the first dispatcher's listener port is written.
                    int port = host.ChannelDispatchers[0].Listener.Uri.Port;
                    // Retries every 100 ms with no limit until the key is created and the value
                    // written, so a lasting registry failure keeps the program here.
                    while (true)
                        try
                        {
                            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\BridaNix\\Control Web OPC UA Driver");

                            // The value name is args[0], for example "endpoint_A", and the data is
                            // the port as text.
                            key.SetValue(args[0], port.ToString());
                            key.Close();
                            break;
                        }
                        catch
                        {
                            System.Threading.Thread.Sleep(100);
                        }

                    // Runs a message loop with no form; the host stays open until the loop exits,
                    // then Close runs below.
                    Application.Run();
                }
                host.Close();
            }
        }
    }

    /// <summary>
    /// CW module and channel directions
    /// </summary>
    public enum TControlWebDirection
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps their numbers; Description holds the
        /// lower-case text name.
        /// </summary>
        [System.ComponentModel.Description("output")]
        dirOutput = 1,
        [System.ComponentModel.Description("input")]
        dirInput = 2,
        [System.ComponentModel.Description("bidirectional")]
        dirBidirect = 3
    };

    /// <summary>
    /// Every parameter has its data type
    /// </summary>
    public enum TControlWebValueType
    {
        /// <summary>
        /// Numbers have gaps (none for 11 to 13 or 15 to 19), so code must not treat them as a
        /// continuous range.
        /// </summary>
        [System.ComponentModel.Description("boolean")]
        vtBoolean = 2, // BOOLEAN
        [System.ComponentModel.Description("shortcard")]
        vtShortCard = 3, // SHORTCARD
        [System.ComponentModel.Description("cardinal")]
        vtCardinal = 4, // CARDINAL
        [System.ComponentModel.Description("longcard")]
        vtLongCard = 5, // LONGCARD
        [System.ComponentModel.Description("shortint")]
        vtShortInt = 6, // SHORTINT
        [System.ComponentModel.Description("integer")]
        vtInteger = 7, // INTEGER
        [System.ComponentModel.Description("longint")]
        vtLongInt = 8, // LONGINT
        [System.ComponentModel.Description("shortreal")]
        vtReal = 9, // SHORTREAL
        [System.ComponentModel.Description("real")]
        vtLongReal = 10, // REAL
        [System.ComponentModel.Description("string")]
        vtDString = 14, // DSTRING
        [System.ComponentModel.Description("data")]
        vtData = 20 // SAFEARRAY [] OF BYTE = array of byte
    };
}
