/*
 * Drives the real endpoint process end to end. Each test starts a ServerProcess and an
 * EndpointService, connects the endpoint to the server's URL, and builds groups of channels with
 * AddGroup, AddItem and UpdateGroup. It then reads, writes or collects change notifications. The
 * helpers turn a false return into a failed assertion, and the Read helper also fails on any
 * nonzero per-channel status. Later assertions rely on the demo group's channel numbers and on the
 * values the server's Demo nodes start with, for example Int32Array {1,2,3,4,5} and DoubleArray
 * {0.5,1.5,2.5,3.5}.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using CW_WCF;
using Microsoft.Win32;
using Xunit;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// The endpoint service mode: the real endpoint process called over WCF as the driver calls it, against the
    /// stand-in OPC UA server.
    /// </summary>
    public class EndpointTests
    {
        /// <summary>
        /// OPC UA status that the demo group's ReadOnly channel 3 gets on write; QueryErrorCode
        /// turns it into the access-level text checked below.
        /// </summary>
        const uint BadNotWritable = 0x803B0000;

        /// <summary>
        /// Connect reports its failure text through the StringBuilder, which becomes the assertion
        /// message so a failed connect shows its reason.
        /// </summary>
        static void Connect(ICwOpcService s, ServerProcess server)
        {
            StringBuilder error;
            Assert.True(s.Connect(server.Url, false, "", "", out error), error.ToString());
        }

        /// <summary>
        /// A group without subscription: channels 0 Extension as a scalar (its first byte), 1 Int32, 2 Byte, 3 ReadOnly,
        /// 4 LocalizedText, 10..14 Int32Array, 15..18 DoubleArray, 20..25 the bytes of Extension.
        /// </summary>
        static int AddDemoGroup(ICwOpcService s)
        {
            int g;
            StringBuilder error;
            // An update rate of -1 gives the group without subscription that the summary
            // describes; on a fresh endpoint this first group gets handle 0.
            Assert.True(s.AddGroup(-1, out g));
            Assert.True(s.AddItem(g, 0, 1, "ns=2;s=Demo.Extension", 0));
            Assert.True(s.AddItem(g, 1, 1, "ns=2;s=Demo.Int32", 0));
            Assert.True(s.AddItem(g, 2, 1, "ns=2;s=Demo.Byte", 0));
            Assert.True(s.AddItem(g, 3, 1, "ns=2;s=Demo.ReadOnly", 0));
            Assert.True(s.AddItem(g, 4, 1, "ns=2;s=Demo.LocalizedText", 0));
            // The count argument lets one array node take a run of consecutive channels, so
            // Int32Array fills 10..14 and DoubleArray fills 15..18.
            Assert.True(s.AddItem(g, 10, 5, "ns=2;s=Demo.Int32Array", 0));
            Assert.True(s.AddItem(g, 15, 4, "ns=2;s=Demo.DoubleArray", 0));
            // The same ExtensionObject node, added again with count 6, exposes its body bytes one
            // per channel on 20..25.
            Assert.True(s.AddItem(g, 20, 6, "ns=2;s=Demo.Extension", 0));
            // UpdateGroup is where items are checked against the server (existence, rank), so
            // errors surface here and not in AddItem, as the tests below show.
            Assert.True(s.UpdateGroup(g, out error), error.ToString());
            return g;
        }

        /// <summary>
        /// Connects and adds the demo group, then returns the service so a test can go straight to
        /// reads and writes.
        /// </summary>
        static ICwOpcService ConnectDemo(EndpointService e, ServerProcess server)
        {
            Connect(e.Service, server);
            AddDemoGroup(e.Service);
            return e.Service;
        }

        /// <summary>
        /// A group of its own holding one item.
        /// </summary>
        static void AddGroup(ICwOpcService s, int updateRate, int channel, int count, string node, int sampling)
        {
            int g;
            StringBuilder error;
            // The update rate and sampling values decide whether the group reports changes; the
            // notification tests vary exactly these two.
            Assert.True(s.AddGroup(updateRate, out g));
            Assert.True(s.AddItem(g, channel, count, node, sampling));
            Assert.True(s.UpdateGroup(g, out error), error.ToString());
        }

        static object[] Read(ICwOpcService s, params int[] channels)
        {
            object[] value, result;
            // ReadS returns values in the order of the channels asked for, with one status per
            // channel; 0 means good.
            Assert.True(s.ReadS(channels, out value, out result));
            Assert.All(result, r => Assert.Equal(0u, r));
            return value;
        }

        static object[] Write(ICwOpcService s, int[] channels, params object[] values)
        {
            // WriteS replaces the values array through ref with one status per channel, and the
            // helper returns that array. A bad status on one channel does not make WriteS return
            // false, as the read-only case shows.
            Assert.True(s.WriteS(channels, ref values));
            return values;
        }

        static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            // Polls every 100 ms until the condition holds; on timeout it returns false rather
            // than throwing, so callers choose whether to assert.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Collects notifications until enough holds (at most 20 s) and returns all collected.
        /// </summary>
        static List<KeyValuePair<int, object>> Notifications(EndpointService e, Func<List<KeyValuePair<int, object>>, bool> enough)
        {
            // TakeNotifications clears its buffer, so each drained batch is kept here and enough
            // sees everything since this call. On timeout, whatever arrived is returned and the
            // caller's asserts decide.
            var all = new List<KeyValuePair<int, object>>();
            WaitFor(() =>
            {
                all.AddRange(e.TakeNotifications());
                return enough(all);
            });
            return all;
        }

        /// <summary>
        /// The endpoint's debug trace file; ReadLog opens it with FileShare.ReadWrite so reading
        /// works while the endpoint may still hold it open for writing.
        /// </summary>
        static readonly string Log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cw_opcua.log");

        static string ReadLog()
        {
            using (var f = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(f))
                return r.ReadToEnd();
        }

        /// <summary>
        /// Values notified for one channel, in arrival order.
        /// </summary>
        static List<object> Of(List<KeyValuePair<int, object>> n, int channel)
        {
            return n.Where(p => p.Key == channel).Select(p => p.Value).ToList();
        }

        [Fact]
        public void Start_RegistersPort_DisconnectEndsProcessUnlessKeptRunning()
        {
            using (var e = new EndpointService())
            {
                // The endpoint stores its port as a string value named after its id; this test
                // expects "48410".
                using (RegistryKey k = EndpointService.KeyHolding("endpoint_test"))
                    Assert.Equal("48410", k.GetValue("endpoint_test"));
                // A second service finds the port taken: it shows why and registers nothing.
                using (RegistryKey k = EndpointService.KeyHolding("endpoint_busy"))
                    k?.DeleteValue("endpoint_busy");
                var second = MonoProcess.Start(Path.Combine(MonoProcess.BinDir, "CwOpcUaEndpoint.exe"), "endpoint_busy 1033");
                // Nothing signals that the second process has given up, so the test waits a fixed
                // time and then kills it.
                Thread.Sleep(5000);
                second.Kill();
                using (RegistryKey k = EndpointService.KeyHolding("endpoint_busy"))
                    Assert.Null(k);
                ((IContextChannel)e.Service).OperationTimeout = TimeSpan.FromSeconds(5);
                // The 5 s operation timeout makes a lost Disconnect reply end the wait quickly.
                try
                {
                    Assert.True(e.Service.Disconnect());
                }
                catch (Exception ex) when (ex is TimeoutException || ex is CommunicationException)
                {
                    // Mono's service host can close before the reply to Disconnect goes out: the process end is what counts.
                }
                // Without parameter 600 set, Disconnect ends the endpoint process.
                Assert.True(e.Process.WaitForExit(15000));
            }
            using (var e = new EndpointService())
            {
                // Parameter 600 set to 1 keeps the process running after Disconnect, so the 2 s
                // wait must time out; Dispose sets it back to 0 and ends the process.
                e.Service.SetParameter(600, 1);
                Assert.True(e.Service.Disconnect());
                Assert.False(e.Process.WaitForExit(2000));
            }
        }

        [Fact]
        public void Connect_TrueOnServer_FalseWithTextWhereNothingListens()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                StringBuilder error;
                // Nothing is expected to listen on port 1, so Connect returns false and the error
                // text carries a fixed prefix.
                Assert.False(e.Service.Connect("opc.tcp://localhost:1", false, "", "", out error));
                Assert.StartsWith("Can not connect to server.: Cannot connect to opc.tcp://localhost:1", error.ToString());
                // On success the error builder is left empty.
                Assert.True(e.Service.Connect(server.Url, false, "operator", "secret", out error));
                Assert.Equal("", error.ToString());
            }
        }

        [Fact]
        public void AddGroupAddItemUpdateGroup_TrueForGoodItems_NamesUnknownNode()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = e.Service;
                Connect(s, server);
                // Group handles count up from 0, so the demo group is 0 and the next group is 1.
                Assert.Equal(0, AddDemoGroup(s));
                int g;
                StringBuilder error;
                Assert.True(s.AddGroup(500, out g));
                Assert.Equal(1, g);
                Assert.True(s.AddItem(g, 30, 1, "ns=2;s=Demo.Counter", 100));
                // AddItem accepts the unknown node. Only UpdateGroup, reading the node's type,
                // finds it missing and names channel 31. The good channel 30 in the same group
                // does not stop UpdateGroup returning false.
                Assert.True(s.AddItem(g, 31, 1, "ns=2;s=Demo.Missing", 100));
                Assert.False(s.UpdateGroup(g, out error));
                Assert.Equal("Can not create channel(s):31-error reading type The node id refers to a node that does not exist in the server address space", error.ToString());
            }
        }

        [Fact]
        public void UpdateGroup_RankMismatch_NamesChannels()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = e.Service;
                Connect(s, server);
                int g;
                StringBuilder error;
                Assert.True(s.AddGroup(-1, out g));
                // Count 3 on a scalar node and count 1 on an array node are both rank mismatches;
                // the error lists each channel as "channel-reason", joined by commas.
                Assert.True(s.AddItem(g, 1, 3, "ns=2;s=Demo.Int32", 0));
                Assert.True(s.AddItem(g, 4, 1, "ns=2;s=Demo.Int32Array", 0));
                Assert.False(s.UpdateGroup(g, out error));
                Assert.Equal("Can not create channel(s):1-is not array, 4-is array", error.ToString());
            }
        }

        [Fact]
        public void ReadS_ScalarsAndArrayRuns_AndBulkRead()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = ConnectDemo(e, server);
                // Channel 0 reads the ExtensionObject as a scalar, giving its first byte, 1.
                // Channels 11..13 are elements 1..3 of Int32Array, giving 2, 3 and 4.
                Assert.Equal(new object[] { (byte)1, -123456, (byte)200, 42, "en:Hello world", 2, 3, 4 }, Read(s, 0, 1, 2, 3, 4, 11, 12, 13));

                object[] value, result;
                // Bulk read: ReadS_Start sizes the result at 4 slots. AddRequest(0,2,{2,1}) fills
                // slots 0..1 with channels 2 and 1, and AddRequest(2,2,{17,18}) fills slots 2..3.
                // GetResult(1,3) returns slots 1..3: channel 1 (-123456), then DoubleArray
                // elements 2 and 3 (2.5 and 3.5).
                Assert.True(s.ReadS_Start(4));
                Assert.True(s.ReadS_AddRequest(0, 2, new[] { 2, 1 }));
                Assert.True(s.ReadS_AddRequest(2, 2, new[] { 17, 18 }));
                Assert.True(s.ReadS_Read());
                Assert.True(s.ReadS_GetResult(1, 3, out value, out result));
                Assert.Equal(new object[] { -123456, 2.5, 3.5 }, value);
                Assert.Equal(new object[] { 0u, 0u, 0u }, result);
            }
        }

        [Fact]
        public void ReadS_WithAndWithoutReadRanges_SameValues()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = ConnectDemo(e, server);
                // 12..14 end one array, 15..16 start the next: two runs.
                var expected = new object[] { -123456, 3, 4, 5, 0.5, 1.5, 3.5 };
                Assert.Equal(expected, Read(s, 1, 12, 13, 14, 15, 16, 18));
                // Parameter 101 set to 0 turns read ranges off, per the test name, and the same
                // channels must still give the same values.
                s.SetParameter(101, 0);
                Assert.Equal(expected, Read(s, 1, 12, 13, 14, 15, 16, 18));
            }
        }

        [Fact]
        public void ReadS_RefusesUnknownChannel_BulkReadRefusesSlicePastStartSize()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = ConnectDemo(e, server);
                object[] value, result;
                // One unknown channel fails the whole ReadS and leaves value null.
                Assert.False(s.ReadS(new[] { 1, 99 }, out value, out result));
                Assert.Null(value);

                Assert.True(s.ReadS_Start(4));
                // Offset 3 plus count 2 passes the start size of 4 and is refused; an empty
                // request is refused too.
                Assert.False(s.ReadS_AddRequest(3, 2, new[] { 1, 2 }));
                Assert.False(s.ReadS_AddRequest(0, 0, new int[0]));
                // Slots 0..3 get channels 1, 2, 3 and 10. GetResult(3,2) would reach slot 4 and
                // fails, while GetResult(3,1) returns channel 10, Int32Array's first element, 1.
                Assert.True(s.ReadS_AddRequest(0, 4, new[] { 1, 2, 3, 10 }));
                Assert.True(s.ReadS_Read());
                Assert.False(s.ReadS_GetResult(3, 2, out value, out result));
                Assert.Null(value);
                Assert.True(s.ReadS_GetResult(3, 1, out value, out result));
                Assert.Equal(new object[] { 1 }, value);
            }
        }

        [Fact]
        public void WriteS_ScalarsAndArrayRun_StatusPerChannel_Status2AfterDisconnect()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = ConnectDemo(e, server);
                // Channels 11 and 12 are elements of one array written as one run. Read-only
                // channel 3 gets BadNotWritable while every other channel still gets 0.
                Assert.Equal(new object[] { 0u, 0u, BadNotWritable, 0u, 0u }, Write(s, new[] { 0, 1, 3, 11, 12 }, 6, 7, 5, 20, 30));
                // Channel 3 keeps 42, and channel 0 reads back 6 as a byte, the ExtensionObject's
                // first body byte.
                Assert.Equal(new object[] { (byte)6, 7, 42, 1, 20, 30, 4, 5 }, Read(s, 0, 1, 3, 10, 11, 12, 13, 14));

                // Keeping the process alive over Disconnect lets writes be tried without a
                // session; each channel then gets status 2 and WriteS returns false.
                s.SetParameter(600, 1);
                Assert.True(s.Disconnect());
                object[] values = { 8, 9 };
                Assert.False(s.WriteS(new[] { 1, 11 }, ref values));
                Assert.Equal(new object[] { 2u, 2u }, values);
            }
        }

        [Fact]
        public void WriteS_ClampsIntegersToNodeType()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = ConnectDemo(e, server);
                // Out-of-range values saturate at the node type's limits: 5e9 becomes
                // int.MaxValue, 300 becomes byte 255, and the doubles 1e10 and -1e10 on Int32Array
                // elements become int.MaxValue and int.MinValue.
                Write(s, new[] { 1, 2, 10, 11 }, 5000000000L, 300, 1e10, -1e10);
                Assert.Equal(new object[] { int.MaxValue, (byte)255, int.MaxValue, int.MinValue }, Read(s, 1, 2, 10, 11));
                // A negative value on the Byte node clamps to 0.
                Write(s, new[] { 2 }, -5);
                Assert.Equal(new object[] { (byte)0 }, Read(s, 2));
            }
        }

        [Fact]
        public void WriteS_WithRangesKeepsServerElements_WithoutRangesWritesLastWrittenValues()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = ConnectDemo(e, server);
                // With ranges on, writing 12 and 13 changes only those elements; channels 10, 11
                // and 14 keep the server's 1, 2 and 5.
                Write(s, new[] { 12, 13 }, -20, -30);
                Assert.Equal(new object[] { 1, 2, -20, -30, 5 }, Read(s, 10, 11, 12, 13, 14));
                // An ExtensionObject is written whole, with no index range, even with ranges on: its body from the values
                // last written per channel.
                Assert.Equal(new object[] { 0u }, Write(s, new[] { 21 }, 9));
                // Channels 20 and 22 were never written, so the body carries 0 for them. Channel
                // 20 was 1 before the write.
                Assert.Equal(new object[] { (byte)0, (byte)9, (byte)0 }, Read(s, 20, 21, 22));
                // Parameter 100 set to 0 turns write ranges off.
                s.SetParameter(100, 0);
                Assert.Equal(new object[] { 0u }, Write(s, new[] { 11 }, 99));
                // The whole array is written from the values last written per channel; never written ones are 0.
                Assert.Equal(new object[] { 0, 99, -20, -30, 0 }, Read(s, 10, 11, 12, 13, 14));
            }
        }

        [Fact]
        public void OnChangeNotification_MonitoredGroup_DeliversNewValuesAndArrayElements()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = e.Service;
                Connect(s, server);
                // The Counter node is on channel 1 and Int32Array on 10..14, both in groups with
                // rate 200 and sampling 100. Each array element arrives as a notification on its
                // own channel.
                AddGroup(s, 200, 1, 1, "ns=2;s=Demo.Counter", 100);
                AddGroup(s, 200, 10, 5, "ns=2;s=Demo.Int32Array", 100);
                // A scalar channel given an array (its rank error ignored, as ignore_item_error does) takes the first
                // element; the next channel keeps its own values.
                int g;
                StringBuilder error;
                Assert.True(s.AddGroup(200, out g));
                Assert.True(s.AddItem(g, 20, 1, "ns=2;s=Demo.Int32Array", 100));
                Assert.True(s.AddItem(g, 21, 1, "ns=2;s=Demo.Counter", 100));
                // UpdateGroup reports channel 20's rank error, yet the group still delivers
                // notifications, as the asserts below show.
                Assert.False(s.UpdateGroup(g, out error));
                // Waits for two counter values so their order can be checked, for the last array
                // element, and for the channels in the mixed group.
                var n = Notifications(e, all => Of(all, 1).Count >= 2 && Of(all, 14).Count >= 1 && Of(all, 20).Count >= 1 && Of(all, 21).Count >= 2);
                Assert.Equal(new object[] { 1, 2, 3, 4, 5 }, Enumerable.Range(10, 5).Select(c => Of(n, c).First()));
                var counter = Of(n, 1);
                Assert.True(counter.Count >= 2);
                // Counter arrives as UInt32 and increases, so the second value is larger than the
                // first.
                Assert.True((uint)counter[1] > (uint)counter[0]);
                // Exactly one value is expected on channel 20: Int32Array's first element, 1.
                Assert.Equal(new object[] { 1 }, Of(n, 20));
                Assert.All(Of(n, 21), v => Assert.IsType<uint>(v));
            }
        }

        [Fact]
        public void OnChangeNotification_NoneWithoutPublishingOrReporting()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = e.Service;
                Connect(s, server);
                // Update rate 0 (channel 1), sampling 0 (channel 2) and update rate -1 (channel 3)
                // each give no notifications; only channel 4, with rate 200 and sampling 100,
                // reports.
                AddGroup(s, 0, 1, 1, "ns=2;s=Demo.Counter", 100);
                AddGroup(s, 200, 2, 1, "ns=2;s=Demo.Counter", 0);
                AddGroup(s, -1, 3, 1, "ns=2;s=Demo.Counter", 100);
                AddGroup(s, 200, 4, 1, "ns=2;s=Demo.Counter", 100);
                var n = Notifications(e, all => Of(all, 4).Count >= 3);
                Assert.True(Of(n, 4).Count >= 3);
                // After at least three values on channel 4, no other channel may appear among the
                // keys.
                Assert.Equal(new[] { 4 }, n.Select(p => p.Key).Distinct());
            }
        }

        [Fact]
        public void QueryErrorCodeSetDebugSetParameterGetData()
        {
            // Deleting the log first means its content comes only from this test's traced Connect.
            File.Delete(Log);
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = e.Service;
                StringBuilder text;
                Assert.True(s.QueryErrorCode(BadNotWritable, out text));
                Assert.Equal("The access level does not allow writing to the Node", text.ToString());
                // The asserted result shows "Suffix" appended to the StringValue when BoolValue is
                // true.
                Assert.Equal("Hello Suffix", s.GetDataUsingDataContract(new CompositeType { BoolValue = true, StringValue = "Hello " }).StringValue);

                // Parameter 1 sets the keep-alive interval, which shows in the trace as
                // KeepAliveInterval=1000.
                s.SetParameter(1, 1000);
                s.SetDebug(1);
                Connect(s, server);
                string traced = ReadLog();
                Assert.Contains("[Endpoint] Connect start URL:" + server.Url, traced);
                Assert.Contains("[Endpoint] KeepAliveInterval=1000", traced);
                Assert.Contains("[Opc.Ua] Session 'CWOpcUaEndpointSessionName' created", traced);
                s.SetDebug(0);
                // With debug off, this second Connect must leave the log unchanged.
                Connect(s, server);
                Assert.Equal(traced, ReadLog());

                AddDemoGroup(s);
                Read(s, 1);
                // After SetParameter(1000, 0) the channels are gone: reading channel 1 fails, and
                // the next AddGroup gets handle 0 again.
                s.SetParameter(1000, 0);
                object[] value, result;
                Assert.False(s.ReadS(new[] { 1 }, out value, out result));
                int g;
                Assert.True(s.AddGroup(-1, out g));
                Assert.Equal(0, g);
            }
        }

        [Fact]
        public void KeepAlive_ServerStopped_ReadsFail_AfterRestartReadsAndNotificationsResume()
        {
            using (var server = new ServerProcess())
            using (var e = new EndpointService())
            {
                var s = e.Service;
                object[] value, result;
                // Keep-alive at 1000 ms, as in the tracing test; the first wait below then allows
                // up to 20 s for reads to start failing once the server stops.
                s.SetParameter(1, 1000);
                Connect(s, server);
                AddGroup(s, 200, 1, 1, "ns=2;s=Demo.Counter", 100);
                Assert.NotEmpty(Notifications(e, all => all.Count > 0));

                server.Stop();
                Assert.True(WaitFor(() => !s.ReadS(new[] { 1 }, out value, out result)));
                server.Start();
                // Reads must recover within 15 s with no new Connect call, so the endpoint has to
                // restore the session itself.
                Assert.True(WaitFor(() => s.ReadS(new[] { 1 }, out value, out result), 15000));
                // Drops notifications queued before recovery, so only new ones satisfy the next
                // wait.
                e.TakeNotifications();
                Assert.NotEmpty(Notifications(e, all => all.Count > 0));
            }
        }
    }
}
