// Stand-in for the SCADA runtime's driver (the host that normally starts the endpoint service and calls it):
// reads the endpoint's port from the registry, connects over WCF net.tcp and runs one typed command a line
// from standard input, one command per ICwOpcService operation, printing the return value and every out/ref value.
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using CW_WCF;

namespace DriverHost
{
    static class Program
    {
        const string Usage =
            "Commands (one a line):\n" +
            "  Connect URL security [user password]   AddGroup updateRate   AddItem group channel count nodeId samplingInterval\n" +
            "  UpdateGroup group   ReadS ch...   ReadS_Start items   ReadS_AddRequest idx items ch...   ReadS_Read\n" +
            "  ReadS_GetResult idx items   WriteS ch=value...   QueryErrorCode code   SetDebug n   SetParameter p v\n" +
            "  GetDataUsingDataContract boolValue text   Disconnect   quit\n" +
            "A value is an integer, a real, true/false, or else a string.";

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: DriverHost endpoint_<id>\n" + Usage);
                return 2;
            }
            // The endpoint service writes its port under one of the maker's keys, as a value named by args[0].
            object port = null;
            using (var maker = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\BridaNix"))
                foreach (string name in maker?.GetSubKeyNames() ?? new string[0])
                    using (var key = maker.OpenSubKey(name))
                        port = port ?? key.GetValue(args[0]);
            if (port == null)
            {
                Console.WriteLine("no port registered for " + args[0]);
                return 1;
            }
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new DuplexChannelFactory<ICwOpcService>(new InstanceContext(new PrintingCallback()), binding,
                new EndpointAddress("net.tcp://localhost:" + port + "/"));
            ICwOpcService service = factory.CreateChannel();
            Console.WriteLine("connected to endpoint service on port " + port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0)
                    continue;
                if (a[0] == "quit")
                    break;
                try
                {
                    Console.WriteLine(Run(service, a));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
            try
            {
                ((ICommunicationObject)service).Close();
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return 0;
        }

        static string Run(ICwOpcService s, string[] a)
        {
            StringBuilder text;
            object[] value, result;
            int[] channels;
            switch (a[0])
            {
                case "Connect":
                    bool ok = s.Connect(a[1], bool.Parse(a[2]), a.Length > 3 ? a[3] : "", a.Length > 4 ? a[4] : "", out text);
                    return ok + " ErrorString=" + text;
                case "Disconnect":
                    return s.Disconnect().ToString();
                case "AddGroup":
                    int handle;
                    ok = s.AddGroup(int.Parse(a[1]), out handle);
                    return ok + " GroupHandle=" + handle;
                case "AddItem":
                    return s.AddItem(int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]), a[4], int.Parse(a[5])).ToString();
                case "UpdateGroup":
                    ok = s.UpdateGroup(int.Parse(a[1]), out text);
                    return ok + " ErrorString=" + text;
                case "ReadS":
                    ok = s.ReadS(a.Skip(1).Select(int.Parse).ToArray(), out value, out result);
                    return ok + " Value=" + Show(value) + " Result=" + Show(result);
                case "ReadS_Start":
                    return s.ReadS_Start(int.Parse(a[1])).ToString();
                case "ReadS_AddRequest":
                    return s.ReadS_AddRequest(int.Parse(a[1]), int.Parse(a[2]), a.Skip(3).Select(int.Parse).ToArray()).ToString();
                case "ReadS_Read":
                    return s.ReadS_Read().ToString();
                case "ReadS_GetResult":
                    ok = s.ReadS_GetResult(int.Parse(a[1]), int.Parse(a[2]), out value, out result);
                    return ok + " Value=" + Show(value) + " Result=" + Show(result);
                case "WriteS":
                    channels = a.Skip(1).Select(p => int.Parse(p.Split('=')[0])).ToArray();
                    value = a.Skip(1).Select(p => Parse(p.Substring(p.IndexOf('=') + 1))).ToArray();
                    ok = s.WriteS(channels, ref value);
                    return ok + " Value=" + Show(value);
                case "QueryErrorCode":
                    ok = s.QueryErrorCode(a[1].StartsWith("0x") ? uint.Parse(a[1].Substring(2), NumberStyles.HexNumber) : uint.Parse(a[1]), out text);
                    return ok + " ErrorText=" + text;
                case "SetDebug":
                    s.SetDebug(uint.Parse(a[1]));
                    return "done";
                case "SetParameter":
                    s.SetParameter(uint.Parse(a[1]), uint.Parse(a[2]));
                    return "done";
                case "GetDataUsingDataContract":
                    CompositeType c = s.GetDataUsingDataContract(new CompositeType { BoolValue = bool.Parse(a[1]), StringValue = a.Length > 2 ? a[2] + " " : "" });
                    return "BoolValue=" + c.BoolValue + " StringValue=" + c.StringValue;
            }
            return "unknown command\n" + Usage;
        }

        static object Parse(string v)
        {
            int i;
            double d;
            bool b;
            if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                return i;
            if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            if (bool.TryParse(v, out b))
                return b;
            return v;
        }

        public static string Show(object v)
        {
            if (v is object[])
                return "[" + string.Join(", ", ((object[])v).Select(Show)) + "]";
            if (v == null)
                return "null";
            return Convert.ToString(v, CultureInfo.InvariantCulture) + (v is uint ? " (0x" + ((uint)v).ToString("X8") + ")" : "");
        }
    }
}
