/*
 * Starts the stub OPC UA server as a separate process on a loopback port found free, and blocks
 * until its standard output reports it is listening; Dispose kills it and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// The stand-in OPC UA server of stubs/, started as its own process on a free port of this machine.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        public readonly int Port;
        Process process;

        public ServerProcess()
        {
            // Binding to port 0 lets the system choose an unused port, which is read back from
            // LocalEndpoint and released for the server.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Start();
        }

        public string Url
        {
            get { return "opc.tcp://localhost:" + Port; }
        }

        public void Start()
        {
            process = MonoProcess.Start(Path.Combine(MonoProcess.BinDir, "OpcUaServer.exe"), Port.ToString());
            string line;
            // Reads output lines until one contains "listening"; a null line means the process
            // closed its output first.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("the OPC UA server did not start");
        }

        public void Stop()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
