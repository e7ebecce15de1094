using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Opc.Ua.Client;
using Xunit;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// The configurator: the Config form driven through its own handlers on the UI thread, against the stand-in server.
    /// </summary>
    public sealed class ConfigTests : IDisposable
    {
        static readonly UiThread Ui = UiThread.Instance;
        readonly TemporaryStores stores = new TemporaryStores();
        readonly List<Config> forms = new List<Config>();
        readonly List<string> files = new List<string>();

        public ConfigTests()
        {
            // xUnit makes a new instance for each test, but the UI thread is shared, so a dialog
            // answer or message left over from an earlier test is cleared here.
            Ui.Answer = null;
            Ui.TakeMessages();
        }

        public void Dispose()
        {
            // Forms are disconnected before they are disposed, and on the UI thread, so no session
            // outlives its test.
            Ui.Run(() => forms.ForEach(f =>
            {
                Private.Call(f, "Disconnect");
                f.Dispose();
            }));
            Ui.Answer = null;
            files.ForEach(File.Delete);
            stores.Dispose();
        }

        string TempPar(string text)
        {
            // A fresh GUID in the name keeps files of different tests apart.
            string path = Path.Combine(Path.GetTempPath(), "cwopcua-" + Guid.NewGuid().ToString("N") + ".par");
            File.WriteAllText(path, text);
            files.Add(path);
            return path;
        }

        Config Start(string parText)
        {
            string path = TempPar(parText);
            Config form = Ui.Run(() => new Config(path, stores.Configuration, 1033));
            forms.Add(form);
            return form;
        }

        Config Connected(ServerProcess server, string items)
        {
            // With security=no no certificate has to be trusted. The tree shows two top nodes,
            // Demo and Many, once the browse after connecting has finished.
            Config form = Start("[server]\nURL=" + server.Url + "\nsecurity=no\n" + items);
            Click(form, "toolStripButton5_Click");
            Assert.True(Ui.WaitFor(() => OpcTree(form).Nodes.Count == 2), "not connected");
            return form;
        }

        static void Click(Config form, string handler)
        {
            Ui.Run(() => Private.Call(form, handler, form, EventArgs.Empty));
        }

        static TreeView ParTree(Config form)
        {
            return Private.Get<TreeView>(form, "treePar");
        }

        static TreeView OpcTree(Config form)
        {
            return Private.Get<TreeView>(form, "treeOPC");
        }

        static ServerSettings Settings(Config form)
        {
            return Private.Get<ServerSettings>(form, "Settings");
        }

        static TreeNode Node(TreeNodeCollection nodes, string text)
        {
            // Single fails the test when no node or more than one node has that text.
            return nodes.Cast<TreeNode>().Single(n => n.Text == text);
        }

        /// <summary>
        /// The next message box shown, as "caption: text".
        /// </summary>
        static string Message()
        {
            string m = null;
            // Only the first of the messages taken in one poll is kept.
            Assert.True(Ui.WaitFor(() => (m = Ui.TakeMessages().FirstOrDefault()) != null), "no message box");
            return m;
        }

        /// <summary>
        /// The parameter tree expanded: texts, a group's publishing interval, a channel's type, direction, sampling interval.
        /// </summary>
        internal static string Tree(Config form)
        {
            // Expanding makes the form build the channel nodes of collapsed groups, so the
            // description lists every channel.
            ParTree(form).ExpandAll();
            return Describe(ParTree(form).Nodes);
        }

        static string Describe(System.Collections.IEnumerable nodes)
        {
            // For example, an Items group with publishing interval 0 holding channel 9 gives
            // "Items 0 {9: ns=2;s=Demo.Double vtLongReal dirInput 0}".
            return string.Join("; ", nodes.Cast<TreeNode>().Select(n =>
            {
                string s = n.Text.Trim();
                var g = n.Tag as ChannelsGroup;
                var c = n.Tag as ChannelDesc;
                if (g != null)
                    s += " " + g.GroupPublishingInterval;
                if (c != null)
                    s += " " + c.ChType + " " + c.ChDir + " " + c.SamplingInterval;
                return n.Nodes.Count == 0 ? s : s + " {" + Describe(n.Nodes) + "}";
            }));
        }

        static string Describe(ServerSettings s)
        {
            // Every public property, in reflection order, joined as "Name=value;".
            return string.Join(";", typeof(ServerSettings).GetProperties().Select(p => p.Name + "=" + p.GetValue(s)));
        }

        /// <summary>
        /// Answers Mono's Open or Save As dialog as a user does: types the path and presses the button.
        /// </summary>
        static DialogResult? FileDialog(Form f, string path)
        {
            Button ok = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Save" || b.Text == "Open");
            // Forms without a Save or Open button are left alone; in both cases null is returned,
            // because the click itself closes the dialog.
            if (ok == null)
                return null;
            // The exact type check skips ComboBox subclasses, leaving the editable file-name box.
            f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            ok.PerformClick();
            return null;
        }

        [Fact]
        public void StartShowsTheFileOrItsErrorAndAnEmptyConfiguration()
        {
            Config form = Start("[server]\nURL=opc.tcp://localhost:4840\nuser_name=operator\nkeep_alive_interval=50\n"
                + "[items]\n5..8,longint,bidirect=ns=2;s=Demo.Int32Array\n9,real,input=ns=2;s=Demo.Double\n"
                + "[monitored_items]\npublishing_interval=500\nsampling_interval=250\n10,longcard,input=ns=2;s=Demo.Counter\n");
            // "real" loads as vtLongReal and "bidirect" as dirBidirect; the plain items group has
            // publishing interval 0, and the monitored group takes 500 from publishing_interval
            // and 250 from sampling_interval for the channel after it.
            Assert.Equal("OPC UA Server {Items 0 {5..8: ns=2;s=Demo.Int32Array vtLongInt dirBidirect 0; 9: ns=2;s=Demo.Double vtLongReal dirInput 0}; "
                + "Monitored Items 500 {10: ns=2;s=Demo.Counter vtLongCard dirInput 250}}", Ui.Run(() => Tree(form)));
            var grid = (ServerSettings)Ui.Run(() => Private.Get<PropertyGrid>(form, "propertyPar").SelectedObject);
            Assert.Equal("opc.tcp://localhost:4840", grid._ServerURL);
            Assert.Equal("operator", grid.UserName);
            // keep_alive_interval=50 in the file is shown as 100 in the grid.
            Assert.Equal(100u, grid.KeepAliveInterval);
            Assert.Empty(Ui.TakeMessages());

            // "float" is not accepted as a channel type, so the whole file is refused.
            Config bad = Start("[server]\nURL=opc.tcp://localhost:4840\n[items]\n1,longint,input=ns=2;s=Demo.Int32\n2,float,input=ns=2;s=Demo.Float\n");
            Assert.Equal(new[] { "Parameter file: Error reading parameter file.\nInvalid channel type in PAR file item:ns=2;s=Demo.Float" }, Ui.TakeMessages());
            // After a failed load the root reads "UA Server" instead of "OPC UA Server", and the
            // URL is empty.
            Assert.Equal("UA Server", Ui.Run(() => Tree(bad)));
            Assert.Equal("", Settings(bad)._ServerURL);
        }

        [Fact]
        public void SaveAsNewOpenAndSaveKeepTheTreeAndTheSettings()
        {
            // Two [items] sections give two polled groups, and the second sampling_interval
            // applies to the channels after it: 10 gets 250 and 11..13 get 100.
            Config form = Start("[server]\nURL=opc.tcp://localhost:4840\nuser_name=operator\npassword=secret\ndebug=yes\nsecurity=no\n"
                + "ignore_connect_error=yes\nignore_item_error=yes\nwrite_array_index_range=no\nread_array_index_range=no\nkeep_alive_interval=2500\n"
                + "[items]\n5..8,longint,bidirectional=ns=2;s=Demo.Int32Array\n9,shortreal,output=ns=2;s=Demo.Float\n[items]\n14,boolean,output=ns=2;s=Demo.Boolean\n"
                + "[monitored_items]\npublishing_interval=500\nsampling_interval=250\n10,longcard,input=ns=2;s=Demo.Counter\n"
                + "sampling_interval=100\n11..13,string,input=ns=2;s=Demo.StringArray\n");
            // The second polled group made monitored in the grid is saved as a [monitored_items] section.
            string before = Ui.Run(() =>
            {
                ((ChannelsGroup)ParTree(form).Nodes[0].Nodes[1].Tag).Monitored = true;
                // The tree and settings are captured after the change so that the reloaded file
                // can be compared with them.
                return Tree(form) + " | " + Describe(Settings(form));
            });
            string saved = Path.Combine(Path.GetTempPath(), "cwopcua-" + Guid.NewGuid().ToString("N") + ".par");
            files.Add(saved);

            Ui.Answer = f => FileDialog(f, saved);
            // Save As writes to the path typed into the dialog, New then empties the form, and
            // Open reads the file back.
            Click(form, "toolStripButton2_Click");
            Click(form, "toolStripButton1_Click");
            Assert.Equal("UA Server | " + Describe(new ServerSettings()), Ui.Run(() => Tree(form) + " | " + Describe(Settings(form))));
            Click(form, "toolStripButton7_Click");
            // The reloaded tree equals the one captured earlier, so the group made monitored in
            // the grid survived the round trip.
            Assert.Equal(before, Ui.Run(() => Tree(form) + " | " + Describe(Settings(form))));

            // Any dialog now gets Cancel; Save writes to the file opened last without asking, as
            // the file's new user_name shows.
            Ui.Answer = f => DialogResult.Cancel;
            Ui.Run(() => Settings(form).UserName = "admin");
            Click(form, "toolStripButton3_Click");
            Assert.Contains("user_name=admin", File.ReadAllText(saved));
            Assert.Empty(Ui.TakeMessages());

            // A file that fails to open is reported, and an empty configuration replaces the old one.
            string bad = TempPar("[items]\n1,longint,input=ns=2;s=Demo.Int32\n");
            Ui.Answer = f => FileDialog(f, bad);
            Click(form, "toolStripButton7_Click");
            // A file without a [server] section is refused as a whole.
            Assert.Equal(new[] { "Parameter file: Error reading parameter file.\nParameter file: missing section [server]" }, Ui.TakeMessages());
            Assert.Equal("UA Server", Ui.Run(() => Tree(form)));

            // A file that cannot be written is reported.
            Ui.Answer = f => FileDialog(f, Path.Combine(Path.GetTempPath(), "cwopcua-missing-folder", "x.par"));
            Click(form, "toolStripButton2_Click");
            // The message carries the text of the exception raised for the missing folder.
            Assert.StartsWith("Parameter file: Error writing parameter file.\nCould not find a part of the path", Assert.Single(Ui.TakeMessages()));
        }

        [Fact]
        public void ConnectAsksForTheUrlReportsErrorsAndBrowses()
        {
            string stoppedUrl;
            // The server is disposed at once, so nothing listens at stoppedUrl afterwards.
            using (var stopped = new ServerProcess())
            {
                stoppedUrl = stopped.Url;
            }
            using (var server = new ServerProcess())
            {
                var prompts = new List<string>();
                // The answers are taken in order. For the first prompt, null keeps the URL shown
                // (stoppedUrl), and the connect fails. The second prompt shows the emptied URL and
                // gets "", which is invalid. The third prompt still shows "" and gets the live
                // server's URL, which connects. That gives the recorded prompts stoppedUrl, "",
                // "".
                var answers = new Queue<string>(new[] { null, "", server.Url });
                Ui.Answer = f =>
                {
                    // Only ServerURL dialogs still waiting for a result are answered, so each
                    // showing is answered once.
                    if (!(f is ServerURL) || f.DialogResult != DialogResult.None)
                        return null;
                    TextBox url = f.Controls.OfType<TextBox>().Single();
                    prompts.Add(url.Text);
                    string answer = answers.Dequeue();
                    if (answer != null)
                        url.Text = answer;
                    f.AcceptButton.PerformClick();
                    return null;
                };
                Config form = Start("[server]\nURL=" + stoppedUrl + "\nsecurity=no\n");
                // Showing the form starts a connection, which prompts for the URL first.
                Ui.Run(() => form.Show());
                Assert.StartsWith("Connect error: Can not connect to server.: Cannot connect to " + stoppedUrl, Message());

                Ui.Run(() => Settings(form)._ServerURL = "");
                Click(form, "toolStripButton5_Click");
                Assert.Equal("Connect: Invalid server URL", Message());
                Click(form, "toolStripButton5_Click");
                Assert.True(Ui.WaitFor(() => OpcTree(form).Nodes.Count == 2));
                Assert.Equal(new[] { stoppedUrl, "", "" }, prompts);

                TreeView opc = OpcTree(form);
                TreeNodeCollection many = Ui.Run(() => Node(opc.Nodes, "Many").Nodes);
                Ui.Run(() => Node(opc.Nodes, "Many").Expand());
                // Many has 120 children: the first browse shows the first 100 and a "<show next>"
                // node in place of the rest.
                Assert.Equal("101 Var001 Var100 <show next>", Ui.Run(() => many.Count + " " + many[0].Text + " " + many[99].Text + " " + many[100].Text));
                Ui.Run(() => opc.SelectedNode = many[100]);
                // Selecting "<show next>" replaces it with the remaining 20, Var101 to Var120.
                Assert.Equal("120 Var101 Var120", Ui.Run(() => many.Count + " " + many[100].Text + " " + many[119].Text));
                // As with more than 100 nodes at the top: browsed into the tree's own nodes.
                Ui.Run(() => Private.Call(form, "BrowseOPC", new Opc.Ua.NodeId("ns=2;s=Many"), opc.Nodes));
                Ui.Run(() => opc.SelectedNode = opc.Nodes[100]);
                Assert.Equal("120 Var101", Ui.Run(() => opc.Nodes.Count + " " + opc.Nodes[100].Text));
                // Browsing the Objects folder into the root nodes again brings back Demo, which
                // the next step finds by name.
                Ui.Run(() => Private.Call(form, "BrowseOPC", Opc.Ua.ObjectIds.ObjectsFolder, opc.Nodes));

                Ui.Run(() =>
                {
                    TreeNode demo = Node(opc.Nodes, "Demo");
                    demo.Expand();
                    opc.SelectedNode = Node(demo.Nodes, "Int32Array");
                });
                var node = (NodeInfo)Ui.Run(() => Private.Get<PropertyGrid>(form, "propertyOPC").SelectedObject);
                Assert.Equal("ns=2;s=Demo.Int32Array", node._NodeId);
                // In the OPC UA standard i=6 is Int32, and value rank 1 is a one-dimensional
                // array.
                Assert.Equal("i=6", node.DataType);
                Assert.Equal(1, node.ValueRankInt);
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, node.ItemValue);
                Assert.True(Ui.Run(() => Private.Get<ToolStripButton>(form, "toolAddToPAR").Enabled));
                Assert.Empty(Ui.TakeMessages());
            }
        }

        [Fact]
        public void AddToParAddAllAndTheGroupAndChannelTools()
        {
            using (var server = new ServerProcess())
            {
                Config form = Connected(server, "[items]\n1..3,longint,input=ns=2;s=Many.Var001\n");
                TreeView opc = OpcTree(form);
                TreeView par = ParTree(form);
                TreeNode demo = Ui.Run(() => Node(opc.Nodes, "Demo"));
                // Nothing is clicked in the parameter tree: loading the file selected the server node, so a new group is made.
                Ui.Run(() =>
                {
                    demo.Expand();
                    foreach (string name in new[] { "Int32Array", "ReadOnly", "Extension", "Float" })
                    {
                        opc.SelectedNode = Node(demo.Nodes, name);
                        Private.Call(form, "toolAddToPAR_Click", form, EventArgs.Empty);
                    }
                });
                TreeNodeCollection groups = Ui.Run(() => par.Nodes[0].Nodes);
                // Numbers continue after the loaded channels 1..3. The five-element Int32Array
                // takes 4..8, ReadOnly is an input at 9, Extension takes six numbers, 10..15, and
                // Float takes 16.
                Assert.Equal("Items 0 {4..8: ns=2;s=Demo.Int32Array vtLongInt dirBidirect 0; 9: ns=2;s=Demo.ReadOnly vtLongInt dirInput 0; "
                    + "10..15: ns=2;s=Demo.Extension vtShortCard dirInput 0; 16: ns=2;s=Demo.Float vtReal dirBidirect 0}",
                    Ui.Run(() => Describe(new[] { groups[1] })));

                // Add All into the loaded group, still collapsed: expanding it rebuilds its channel nodes after each add.
                Click(form, "toolToggleCheckBoxes_Click");
                Ui.Run(() =>
                {
                    par.SelectedNode = groups[0];
                    demo.Checked = true;
                });
                // Demo itself cannot be communicated, so checking it is undone and its 23 children
                // are checked instead.
                Assert.Equal("Select: Selected node can not be communicated. Do you want to sellect all child nodes.", Message());
                Assert.False(Ui.Run(() => demo.Checked));
                Assert.Equal(23, Ui.Run(() => demo.Nodes.Cast<TreeNode>().Count(n => n.Checked)));
                Click(form, "toolAddAll_Click");
                Assert.Empty(Ui.TakeMessages());
                string added = Ui.Run(() => Describe(groups[0].Nodes));
                // Add All appends the 23 checked nodes to the selected, loaded group after 1..3,
                // numbering from 17. The arrays among them take several numbers each, so the last
                // channel is 55.
                Assert.StartsWith("1..3: ns=2;s=Many.Var001 vtLongInt dirInput 0; 17: ns=2;s=Demo.Boolean vtBoolean dirBidirect 0; 18: ns=2;s=Demo.SByte vtShortInt dirBidirect 0;", added);
                Assert.EndsWith("54: ns=2;s=Demo.ReadOnly vtLongInt dirInput 0; 55: ns=2;s=Demo.Counter vtLongCard dirInput 0", added);
                Assert.Equal(24, Ui.Run(() => groups[0].Nodes.Count));
                Assert.Equal(55, form.LastchannelNumber);

                Click(form, "toolAddGroup_Click");
                Assert.Equal(3, Ui.Run(() => groups.Count));
                Ui.Run(() => par.SelectedNode = groups[2]);
                // Deleting removes the new third group, then the first channel of the second
                // group, Int32Array.
                Click(form, "toolDeleteGroup_Click");
                Ui.Run(() => par.SelectedNode = groups[1].Nodes[0]);
                Click(form, "toolDeleteItem_Click");
                Ui.Run(() => par.SelectedNode = groups[1].Nodes[0]);
                Ui.Run(() => Private.Call(form, "treePar_KeyDown", par, new KeyEventArgs(Keys.Delete)));
                // The Delete key asks first. The channel is still removed, as the remaining
                // channels show.
                Assert.Equal("Delete: Are you sure you want to delete selected channel", Message());
                Ui.Run(() => par.SelectedNode = groups[0]);
                Ui.Run(() => Private.Call(form, "treePar_KeyDown", par, new KeyEventArgs(Keys.Delete)));
                Assert.Equal("Delete: Are you sure you want to delete selected group", Message());
                // After the first group is deleted by key, only the group created by Add to PAR
                // remains.
                Assert.Equal(new[] { "Items" }, Ui.Run(() => groups.Cast<TreeNode>().Select(n => n.Text).ToArray()));
                Assert.Equal("Items 0 {10..15: ns=2;s=Demo.Extension vtShortCard dirInput 0; 16: ns=2;s=Demo.Float vtReal dirBidirect 0}",
                    Ui.Run(() => Describe(new[] { groups[0] })));
                // The group's own channel list matches its tree nodes after the deletes.
                Assert.Equal(2, Ui.Run(() => ((ChannelsGroup)groups[0].Tag).Channels.Count));
            }
        }

        [Fact]
        public void DisconnectClearsTheServerTreeAndAStoppedServerTerminatesTheConnection()
        {
            using (var server = new ServerProcess())
            {
                Config form = Connected(server, "");
                // Disconnect empties the server tree and drops the session.
                Click(form, "toolStripButton4_Click");
                Assert.Equal(0, Ui.Run(() => OpcTree(form).Nodes.Count));
                Assert.Null(Private.Get<Session>(form, "UaSession"));

                Click(form, "toolStripButton5_Click");
                Assert.True(Ui.WaitFor(() => OpcTree(form).Nodes.Count == 2));
                server.Stop();
                // Stopping the server ends the connection: the form reports it and clears the
                // server tree.
                Assert.Equal("Connect error: The connection to the server has been terminated.", Message());
                Assert.Equal(0, Ui.Run(() => OpcTree(form).Nodes.Count));
            }
        }
    }
}
