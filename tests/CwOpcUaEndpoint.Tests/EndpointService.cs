using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CW_WCF;
using Microsoft.Win32;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// The endpoint service started as the runtime starts it (`CwOpcUaEndpoint.exe endpoint_&lt;id&gt; 1033`), and a
    /// client that calls it over WCF as the driver does: port from the registry, net.tcp duplex channel.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class EndpointService : ICwOpcDuplexCallback, IDisposable
    {
        const string Id = "endpoint_test";
        public readonly Process Process;
        public readonly ICwOpcService Service;
        readonly List<KeyValuePair<int, object>> notifications = new List<KeyValuePair<int, object>>();

        public EndpointService()
        {
            using (RegistryKey k = KeyHolding(Id))
                k?.DeleteValue(Id);
            Process = MonoProcess.Start(Path.Combine(MonoProcess.BinDir, "CwOpcUaEndpoint.exe"), Id + " 1033");
            object port = null;
            for (int i = 0; i < 600 && port == null && !Process.HasExited; i++)
            {
                Thread.Sleep(100);
                using (RegistryKey k = KeyHolding(Id))
                    port = k?.GetValue(Id);
            }
            if (port == null)
                throw new InvalidOperationException("the endpoint service did not register its port");
            var factory = new DuplexChannelFactory<ICwOpcService>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://localhost:" + port + "/"));
            Service = factory.CreateChannel();
        }

        /// <summary>
        /// The current user's key under Software\BridaNix that holds a value named id (where the service writes its port), or null.
        /// </summary>
        public static RegistryKey KeyHolding(string id)
        {
            using (RegistryKey maker = Registry.CurrentUser.OpenSubKey("Software\\BridaNix"))
                foreach (string name in maker?.GetSubKeyNames() ?? new string[0])
                {
                    RegistryKey k = maker.OpenSubKey(name, true);
                    if (k.GetValue(id) != null)
                        return k;
                    k.Close();
                }
            return null;
        }

        public void OnChangeNotification(int ChannelNumber, object Value)
        {
            lock (notifications)
                notifications.Add(new KeyValuePair<int, object>(ChannelNumber, Value));
        }

        /// <summary>
        /// Returns and forgets the notifications received so far, in order.
        /// </summary>
        public List<KeyValuePair<int, object>> TakeNotifications()
        {
            lock (notifications)
            {
                var r = new List<KeyValuePair<int, object>>(notifications);
                notifications.Clear();
                return r;
            }
        }

        /// <summary>
        /// Ends the endpoint as the driver does, by Disconnect (with SetParameter 600 back to 0): under Mono the service
        /// does not see a closed or aborted client channel, so ChannelError never ends it. The reply of Disconnect can
        /// be lost when the process exits first, hence the bounded wait.
        /// </summary>
        public void Dispose()
        {
            if (!Process.HasExited)
                Task.Run(() =>
                {
                    try
                    {
                        Service.SetParameter(600, 0);
                        Service.Disconnect();
                    }
                    catch
                    {
                    }
                }).Wait(5000);
            ((ICommunicationObject)Service).Abort();
            if (!Process.WaitForExit(15000))
                Process.Kill();
            Process.WaitForExit();
        }
    }
}
