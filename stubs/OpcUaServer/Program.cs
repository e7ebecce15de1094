// Stand-in for a device's OPC UA server: "OpcUaServer <port>" listens on localhost at that port, offers an unsecured
// and a secure endpoint (with a self-signed certificate made at first start and kept beside the exe) and serves the
// demo address space.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Opc.Ua;

namespace OpcUaServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: OpcUaServer <port>");
                return 2;
            }
            byte[] certificate = LoadOrCreateCertificate();
            AddressSpace addressSpace = new AddressSpace();
            Timer counter = new Timer(state => addressSpace.Tick(), null, 1000, 1000);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            string url = "opc.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            Console.WriteLine("listening on " + url);
            while (true)
            {
                ServerSession session = new ServerSession(listener.AcceptTcpClient(), addressSpace, certificate, url);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The DER of OpcUaServer.der beside the exe; made (with OpcUaServer.pfx holding the key) when missing.
        /// </summary>
        private static byte[] LoadOrCreateCertificate()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            string path = Path.Combine(directory, "OpcUaServer.der");
            if (!File.Exists(path))
            {
                byte[] pfx;
                X509Certificate2 certificate = CertificateFactory.CreateSelfSigned("CN=OpcUaServer, O=Stand-in", "urn:localhost:OpcUaServer", 2048, out pfx);
                File.WriteAllBytes(Path.Combine(directory, "OpcUaServer.pfx"), pfx);
                File.WriteAllBytes(path, certificate.RawData);
            }
            return File.ReadAllBytes(path);
        }
    }
}
