/*
 * Edits a parameter file that binds numbered channels to OPC UA node ids, and browses a live OPC
 * UA server to pick those nodes. LoadPar reads the file through IniReader into Settings and into
 * treePar, where ServerTreeElem holds ChannelsGroup nodes whose ChannelDesc children are built
 * when a group is expanded; SavePar writes the same structure back. ConnectToServer opens
 * UaSession, and BrowseOPC fills treeOPC with NodeInfo nodes in pages of 100. AddToPar turns a
 * Variable node into a ChannelDesc numbered from LastchannelNumber + 1 and files it under the
 * group chosen by the current treePar selection. ServerTreeElem, Settings, UaSession and
 * LastchannelNumber are shared by all these paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO;
using Opc.Ua;
using Opc.Ua.Client;
using CW;

namespace CwOpcUaEndpoint
{
    public partial class Config : Form
    {
        /// <summary>
        /// Set by the constructor to the newest instance; used as the owner of message boxes shown
        /// from tree and keep-alive handlers.
        /// </summary>
        public static Config MainConfigForm;
        /// <summary>
        /// Path used by the Save button; it stays null until a file is loaded or saved under a
        /// chosen name, and then Save asks for a path.
        /// </summary>
        string ParFilePath;
        /// <summary>
        /// Server section of the file; shown in propertyPar when the server node is selected,
        /// replaced by CreateNewPar and reused by LoadPar.
        /// </summary>
        ServerSettings Settings = new ServerSettings();
        /// <summary>
        /// Lan and the message box captions compare it with 1029 to choose the cz texts.
        /// </summary>
        int Language;
        /// <summary>
        /// Root of treePar; group nodes are its direct children, and SavePar writes only those
        /// children.
        /// </summary>
        TreeNode ServerTreeElem;
        /// <summary>
        /// Passed to EndpointConfiguration.Create and to Session.Create when connecting.
        /// </summary>
        ApplicationConfiguration appConfiguration;
        /// <summary>
        /// Current session, or null while disconnected; Session_KeepAlive compares incoming
        /// sessions with it by reference.
        /// </summary>
        Session UaSession;
        /// <summary>
        /// Highest channel index in use. ReadChannels sets it to the largest last index in the file
        /// and AddToPar numbers each new channel after it; deleting channels or groups never lowers
        /// it, so numbers are not reused.
        /// </summary>
        public int LastchannelNumber;

        /// <summary>
        /// Title of a group node in treePar, shared by ReadChannels, toolAddGroup_Click and
        /// AddToPar so all three label groups the same way.
        /// </summary>
        public static String GenGroupTreeTitleName(bool monitored)
        {
            if (monitored)
                return "Monitored Items";
            else
                return "Items";
        }

        /// <summary>
        /// _ParFilePath must not be null, because its Length is read; an empty string starts with a
        /// new configuration. InitializeComponent has to run before LoadPar or CreateNewPar, since
        /// both rebuild treePar and set propertyPar.
        /// </summary>
        public Config(string _ParFilePath, ApplicationConfiguration ac, int _Language)
        {
            MainConfigForm = this;
            Language = _Language;

            InitializeComponent();
            propertyOPC.ViewForeColor = Color.FromArgb(1, 0, 0);

            // The form takes 3/5 of the width and 4/5 of the height of the primary working area;
            // for a 1920 by 1040 area that is 1152 by 832, with integer division dropping any
            // fraction.
            this.Width = Screen.PrimaryScreen.WorkingArea.Width * 3 / 5;
            this.Height = Screen.PrimaryScreen.WorkingArea.Height * 4 / 5;

            appConfiguration = ac;

            String ErrorString;
            if (_ParFilePath.Length > 0)
            {
                // A failed load is reported and then replaced by an empty configuration, so the
                // form never keeps the partly filled tree that LoadPar may leave.
                if (LoadPar(_ParFilePath, out ErrorString) == 0)
                {
                    MessageBox.Show(Lan("Error reading parameter file.", "Chyba při čtení parametrického souboru.") + "\n" + ErrorString,
                        (Language == 1029) ? "Parametrický soubor" : "Parameter file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    CreateNewPar();
                }
            }
            else
            {
                CreateNewPar();
            }
        }

        /// <summary>
        /// Returns the cz text when Language is 1029 and the en text otherwise; both arguments are
        /// built before the call in either case.
        /// </summary>
        String Lan(String en, String cz)
        {
            if (Language == 1029)
                return cz;
            else
                return en;
        }
        /// <summary>
        /// Builds one ChannelsGroup for each instance of an [items] or [monitored_items] section;
        /// these sections may repeat. A group is created only when the first item line arrives, so
        /// a section holding only interval keys adds nothing. Item lines have the form
        /// "first[..last],type,direction=itemId". Parsing stops at the first bad entry and returns
        /// false with the reason in ErrorString; LoadPar then fails.
        /// </summary>
        bool ReadChannels(bool Create, IniReader Ini, out string ErrorString)
        {
            // Numbering restarts from zero so the value ends as the largest last index found in
            // this file.
            LastchannelNumber = 0;
            // Each section name maps to a list of its instances, and each instance is a list of
            // key/value pairs in file order, which is why repeated [items] sections each become a
            // group of their own.
            foreach (KeyValuePair<String, List<List<KeyValuePair<string, string>>>> entry in Ini.ini)
            {
                foreach (List<KeyValuePair<string, string>> sectioni in entry.Value)
                {
                    String section = entry.Key;
                    // The [server] section and any unknown section are skipped here; LoadPar reads
                    // [server] itself.
                    if (section != "monitored_items" && section != "items")
                        continue;

                    // Group and intervals are per instance, so intervals of one section never
                    // carry over into the next one.
                    ChannelsGroup gr = null;
                    int groupPublishingInterval = 0;
                    int groupSamplingInterval = 0;
                    bool Monitored = (section == "monitored_items");
                    if (Monitored == false)
                        groupPublishingInterval = 0;
                    foreach (KeyValuePair<string, string> sekv in sectioni)
                    {
                        String key = sekv.Key;
                        String value = sekv.Value;

                        // The publishing interval is copied into the group only when the group is
                        // created at the first item, so a later value would have no effect and is
                        // rejected instead.
                        if (key == "publishing_interval")
                        {
                            if (Monitored == false)
                            {
                                ErrorString = Lan("Can not define publishing_interval in not monitored section", "Parametr publishing_interval je možné definovat jen v sekci monitored_items");
                                return false;
                            }
                            if (gr != null)
                            {
                                ErrorString = Lan("Define publishing_interval before items definition", "Parametr publishing_interval musí být definován před definicí položek");
                                return false;
                            }
                            if (!Int32.TryParse(value, out groupPublishingInterval))
                            {
                                ErrorString = Lan("Invalid parameter value " + key + " = " + value, "Chybná hodnota parametru " + key + " = " + value);
                                return false;
                            }
                            continue;
                        }

                        // Unlike publishing_interval this key may appear between items; each item
                        // takes the last value seen before it. For "sampling_interval=100", item
                        // 1, "sampling_interval=500", item 2, the items get 100 and 500, matching
                        // the line SavePar writes before every channel.
                        if (key == "sampling_interval")
                        {
                            if (Monitored == false)
                            {
                                ErrorString = Lan("Can not define sampling_interval in not monitored section", "Parametr sampling_interval je možné definovat jen v sekci monitored_items");
                                return false;
                            }
                            if (!Int32.TryParse(value, out groupSamplingInterval))
                            {
                                ErrorString = Lan("Invalid parameter value " + key + " = " + value, "Chybná hodnota parametru " + key + " = " + value);
                                return false;
                            }
                            continue;
                        }


                        // With Create true the group and its tree node are made at the first item
                        // line. The empty child node lets the tree show an expand sign;
                        // treePar_BeforeExpand replaces it with the real channel nodes.
                        if (Create && gr == null)
                        {
                            gr = new ChannelsGroup();
                            gr.Monitored = Monitored;
                            gr.GroupPublishingInterval = groupPublishingInterval;

                            TreeNode trNod = new TreeNode(GenGroupTreeTitleName(Monitored));
                            trNod.Tag = gr;
                            gr.treeElem = trNod;
                            trNod.Nodes.Add(new TreeNode());
                            ServerTreeElem.Nodes.Add(trNod);
                        }

                        // Only the key is split, so the key must have exactly three
                        // comma-separated parts: index or range, type, direction, e.g.
                        // "5..8,real,input". The item id is the value and may itself contain
                        // commas.
                        String[] labCI = key.Split(',');
                        if (labCI.Length != 3)
                        {
                            ErrorString = Lan("Invalid key in parameter file section:" + section + " key:" + key,
                                            "Chybný parametr:" + key + ", v sekci:" + section);
                            return false;
                        }

                        int cis1;
                        int cis2;

                        if (labCI[0].Contains(".."))
                        {
                            // Splitting on single dots turns "5..8" into "5", "" and "8", hence
                            // the check for three parts and the use of indexes 0 and 2; "5...8"
                            // yields four parts and is rejected.
                            String[] ccis = labCI[0].Split('.');
                            if (ccis.Count() != 3)
                            {
                                ErrorString = Lan("Invalid channel definition:" + labCI[0],
                                                "Chybná definice kanálu:" + labCI[0]);
                                return false;
                            }
                            if (!Int32.TryParse(ccis[0], out cis1))
                            {
                                ErrorString = Lan("Invalid channel number" + ccis[0],
                                                "Chybné číslo kanálu " + ccis[0]);
                                return false;
                            }

                            if (!Int32.TryParse(ccis[2], out cis2))
                            {
                                ErrorString = Lan("Invalid channel number" + ccis[2],
                                                "Chybné číslo kanálu " + ccis[2]);
                                return false;
                            }

                            // A descending range such as "8..5" is an error; equal ends such as
                            // "5..5" give one channel.
                            if (cis1 > cis2)
                            {
                                ErrorString = Lan("Invalid channel range:" + labCI[0],
                                                "Chybný rozsah kanálu:" + labCI[0]);
                                return false;
                            }
                        }
                        else
                        {
                            if (!Int32.TryParse(labCI[0], out cis1))
                            {
                                ErrorString = Lan("Invalid channel number" + labCI[0],
                                                "Chybné číslo kanálu " + labCI[0]);
                                return false;
                            }
                            // A single index is stored as a range of length one.
                            cis2 = cis1;
                        }

                        // Tracks the largest last index, e.g. items "1..4" and "10" leave
                        // LastchannelNumber at 10, so AddToPar continues at 11.
                        if (cis2 > LastchannelNumber)
                            LastchannelNumber = cis2;


                        // "bidirect" and "bidirectional" both set input and output; any other word
                        // than input, output or these two fails the load.
                        String strInputOutput = labCI[2].Trim();
                        bool input = (strInputOutput == "input");
                        bool output = (strInputOutput == "output");
                        if (strInputOutput == "bidirect" || strInputOutput == "bidirectional")
                            input = output = true;
                        if (!input && !output)
                        {
                            ErrorString = Lan("Invalid channel direction in PAR file item:" + value,
                                             "Chybný směr kanálu položka:" + value);
                            return false;
                        }

                        TControlWebValueType wtype;
                        String strType = labCI[1].Trim();
                        // "shortreal" maps to vtReal and "real" to vtLongReal; SavePar writes the
                        // inverse names, so a save and reload keeps every type.
                        if (strType == "boolean")
                            wtype = TControlWebValueType.vtBoolean;
                        else if (strType == "shortint")
                            wtype = TControlWebValueType.vtShortInt;
                        else if (strType == "shortcard")
                            wtype = TControlWebValueType.vtShortCard;
                        else if (strType == "integer")
                            wtype = TControlWebValueType.vtInteger;
                        else if (strType == "cardinal")
                            wtype = TControlWebValueType.vtCardinal;
                        else if (strType == "longint")
                            wtype = TControlWebValueType.vtLongInt;
                        else if (strType == "longcard")
                            wtype = TControlWebValueType.vtLongCard;
                        else if (strType == "shortreal")
                            wtype = TControlWebValueType.vtReal;
                        else if (strType == "real")
                            wtype = TControlWebValueType.vtLongReal;
                        else if (strType == "string")
                            wtype = TControlWebValueType.vtDString;
                        else
                        {
                            ErrorString = Lan("Invalid channel type in PAR file item:" + value,
                                             "Chybý typ kanálu položka:" + value);
                            return false;
                        }

                        // The channel count is last - first + 1, so "5..8" describes 4 channels
                        // starting at 5, and the value of the line becomes the item id.
                        ChannelDesc cBlok = new ChannelDesc(wtype, input, output, (UInt32)cis1, (UInt32)(cis2 - cis1 + 1), value);
                        cBlok.SamplingInterval = groupSamplingInterval;
                        // The channel receives its group's Monitored flag, so channels in [items]
                        // and [monitored_items] sections are set up differently.
                        cBlok.UpdateSamplingIntervalEnable(gr.Monitored);
                        gr.Channels.Add(cBlok);
                    }
                }
            }
            // On success ErrorString is null and every matching section has been turned into a
            // group.
            ErrorString = null;
            return true;

        }


        /// <summary>
        /// Returns 1 on success and 0 on failure, e.g. a bad item line with ReadChannels'
        /// ErrorString; after an exception ErrorString stays null.
        /// Settings is reused, not recreated, so a server key missing from the file keeps its
        /// previous value. Only URL is reset first.
        /// </summary>
        public int LoadPar(String _ParFilePath, out string ErrorString)
        {
            ErrorString = null;
            // The path is stored before parsing, so after a failed load Save still targets this
            // file.
            ParFilePath = _ParFilePath;
            try
            {
                // Any exception from reading the file or from the steps below ends in the catch at
                // the end and returns 0.
                IniReader Ini = new IniReader(ParFilePath);


                // sekce server

                if (!Ini.ini.ContainsKey("server"))
                {
                    ErrorString = Lan("Parameter file: missing section [server]", "Parametrický soubor: chybí sekce [server]");
                    return 0;
                }
                // Exactly one instance of [server] is accepted; a repeated section fails the load
                // instead of being merged.
                if (Ini.ini["server"].Count() > 1)
                {
                    ErrorString = Lan("Parameter file: only one section [server] allowed", "Parametrický soubor: vícenásobná definice sekce [server]");
                    return 0;
                }

                Settings._ServerURL = "";
                foreach (KeyValuePair<String, String> sekv in Ini.ini["server"].First())
                {
                    // Keys and values are trimmed and unknown keys are ignored. A flag is true
                    // only for the exact word "yes"; "no" or any other word makes it false.
                    String key = sekv.Key.Trim();
                    if (key == "URL")
                        Settings._ServerURL = sekv.Value.Trim();
                    if (key == "user_name")
                        Settings.UserName = sekv.Value.Trim();
                    if (key == "password")
                        Settings.Password = sekv.Value.Trim();
                    if (key == "debug")
                        Settings.ServerDebug = sekv.Value.Trim() == "yes";
                    if (key == "security")
                        Settings.Security = sekv.Value.Trim() == "yes";
                    if (key == "ignore_connect_error")
                        Settings.IgnoreConnectError = sekv.Value.Trim() == "yes";
                    if (key == "ignore_item_error")
                        Settings.IgnoreItemError = sekv.Value.Trim() == "yes";
                    if (key == "write_array_index_range")
                        Settings.ServerSupportWriteArrayRanges = sekv.Value.Trim() == "yes";
                    if (key == "read_array_index_range")
                        Settings.ServerSupportReadArrayRanges = sekv.Value.Trim() == "yes";
                    if (key == "keep_alive_interval")
                    {
                        // The interval is clamped to 100..600000, so 50 becomes 100 and 900000
                        // becomes 600000; a value that does not parse throws inside this try, is
                        // swallowed, and leaves the previous interval in Settings.
                        try
                        {
                            Settings.KeepAliveInterval = UInt32.Parse(sekv.Value.Trim());
                            if (Settings.KeepAliveInterval < 100)
                                Settings.KeepAliveInterval = 100;
                            if (Settings.KeepAliveInterval > 600000)
                                Settings.KeepAliveInterval = 600000;
                        }
                        catch
                        {
                        }
                    }

                }

                // URL is required; a file without it fails even though the rest of [server] has
                // already been applied to Settings.
                if (Settings._ServerURL == "")
                {
                    ErrorString = Lan("Parameter file: missing parameter URL in section server", "Parametrický soubor: chybí parametr URL (v sekci [server])");
                    return 0;
                }

                // The old tree is cleared before channels are read, so after a channel error the
                // tree holds the server node and only the groups built so far. EndUpdate runs
                // before that error return so the tree still redraws.
                treePar.BeginUpdate();
                treePar.Nodes.Clear();
                ServerTreeElem = new TreeNode(Lan("OPC UA Server ", "OPC UA Server "));
                treePar.Nodes.Add(ServerTreeElem);

                bool channelsRead = ReadChannels(true, Ini, out ErrorString);
                treePar.EndUpdate();
                if (!channelsRead)
                    return 0;
                ServerTreeElem.Expand();
                // Selecting the server node shows the loaded Settings in the property grid, and makes
                // AddToPar start a new group.
                treePar.SelectedNode = ServerTreeElem;
                ParTreeSelect(ServerTreeElem);
                return 1;
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Replaces Settings with a new instance and leaves only the server node in the tree;
        /// channels are numbered from 1 again.
        /// </summary>
        void CreateNewPar()
        {
            // A new ServerSettings instance gives every server key its default value, unlike
            // LoadPar, which reuses Settings.
            Settings = new ServerSettings();
            LastchannelNumber = 0;
            treePar.BeginUpdate();
            treePar.Nodes.Clear();

            ServerTreeElem = new TreeNode(Lan("UA Server", "UA Server"));
            treePar.Nodes.Add(ServerTreeElem);

            treePar.EndUpdate();
            ServerTreeElem.Expand();
            treePar.SelectedNode = ServerTreeElem;
            ParTreeSelect(ServerTreeElem);
        }

        /// <summary>
        /// Writes a flag only when it differs from the given default, e.g. Security false with
        /// default true writes "security=no", and an unchanged flag produces no line.
        /// </summary>
        void WriteBool(StreamWriter file, String kw, bool b, bool bDefault)
        {
            if (b != bDefault)
                file.WriteLine(kw + "=" + (b ? "yes" : "no"));
        }

        /// <summary>
        /// Returns 0 only if the file cannot be opened, with the reason in ErrorString. It writes
        /// [server] and then one section per group in tree order, in the format ReadChannels accepts.
        /// </summary>
        public int SavePar(String _ParFilePath, out String ErrorString)
        {
            // On success ErrorString is an empty string here, not null as in LoadPar.
            ErrorString = "";
            StreamWriter file;
            try
            {
                // The second argument false replaces any existing content of the file.
                file = new StreamWriter(_ParFilePath, false);
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;
                return 0;
            }

            // server
            file.WriteLine("[server]");
            // LoadPar requires URL, so a file saved while the URL is empty is rejected when loaded
            // again.
            if (Settings._ServerURL != "")
            {
                file.WriteLine("  URL=" + Settings._ServerURL);
            }
            // User name and password are written only when set, so loading the file leaves them as
            // they were when absent.
            if (Settings.UserName != null)
                file.WriteLine("  user_name=" + Settings.UserName);
            if (Settings.Password != null)
                file.WriteLine("  password=" + Settings.Password);
            WriteBool(file, "  debug", Settings.ServerDebug, false);
            WriteBool(file, "  security", Settings.Security, true);
            WriteBool(file, "  ignore_connect_error", Settings.IgnoreConnectError, false);
            WriteBool(file, "  ignore_item_error", Settings.IgnoreItemError, false);
            WriteBool(file, "  write_array_index_range", Settings.ServerSupportWriteArrayRanges, true);
            WriteBool(file, "  read_array_index_range", Settings.ServerSupportReadArrayRanges, true);
            // The keep-alive interval is written only when it differs from 10000.
            if (Settings.KeepAliveInterval != 10000)
                file.WriteLine("  keep_alive_interval=" + Settings.KeepAliveInterval.ToString());

            // Groups come from the children of ServerTreeElem in tree order, but channels come
            // from gr.Channels; a collapsed group whose channel nodes were never built still saves
            // every channel.
            if (ServerTreeElem != null)
            {
                foreach (TreeNode gtrn in ServerTreeElem.Nodes)
                {
                    if (gtrn.Tag is ChannelsGroup)
                    {
                        ChannelsGroup gr = gtrn.Tag as ChannelsGroup;

                        file.WriteLine("");
                        // A monitored group always writes publishing_interval first, which
                        // ReadChannels requires to precede its items.
                        if (gr.Monitored)
                        {
                            file.WriteLine("[monitored_items]");
                            file.WriteLine("  publishing_interval = " + gr.GroupPublishingInterval);
                        }
                        else
                        {
                            file.WriteLine("[items]");
                        }

                        foreach (ChannelDesc ch in gr.Channels)
                        {
                            // Writing sampling_interval before every channel lets ReadChannels
                            // give each channel its own value when the file is read back.
                            if (gr.Monitored)
                            {
                                file.WriteLine("  sampling_interval = " + ch.SamplingInterval);
                            }
                            String line = "";
                            // A one-channel entry is written as "5", a wider one as "5..8",
                            // followed by ",type,direction=itemId", e.g. "
                            // 5..8,real,input=someItem".
                            if (ch.DriverIndexFirst == ch.DriverIndexLast)
                            {
                                line += "  " + ch.DriverIndexFirst;
                            }
                            else
                            {
                                line += "  " + ch.DriverIndexFirst + ".." + ch.DriverIndexLast;
                            }
                            line += ",";

                            // typ
                            if (ch.ChType == TControlWebValueType.vtBoolean)
                                line += "boolean";
                            if (ch.ChType == TControlWebValueType.vtShortInt)
                                line += "shortint";
                            if (ch.ChType == TControlWebValueType.vtShortCard)
                                line += "shortcard";
                            if (ch.ChType == TControlWebValueType.vtInteger)
                                line += "integer";
                            if (ch.ChType == TControlWebValueType.vtCardinal)
                                line += "cardinal";
                            if (ch.ChType == TControlWebValueType.vtLongInt)
                                line += "longint";
                            if (ch.ChType == TControlWebValueType.vtLongCard)
                                line += "longcard";
                            if (ch.ChType == TControlWebValueType.vtReal)
                                line += "shortreal";
                            if (ch.ChType == TControlWebValueType.vtLongReal)
                                line += "real";
                            if (ch.ChType == TControlWebValueType.vtDString)
                                line += "string";
                            line += ",";

                            // smer
                            if (ch.ChDir == TControlWebDirection.dirBidirect)
                                line += "bidirect";
                            if (ch.ChDir == TControlWebDirection.dirInput)
                                line += "input";
                            if (ch.ChDir == TControlWebDirection.dirOutput)
                                line += "output";
                            line += "=";

                            line += ch.ItemId;
                            file.WriteLine(line);
                        }
                    }
                }
            }

            // Close flushes the buffered lines; the file holds the full content only after this
            // call.
            file.Close();
            return 1;
        }

        /// <summary>
        /// Delete group is enabled only on a group node; Add group is enabled for every node.
        /// </summary>
        public void UpdateGroupTools(TreeNode node)
        {
            toolDeleteGroup.Enabled = node.Tag is ChannelsGroup;
            toolAddGroup.Enabled = true;
        }

        /// <summary>
        /// Builds the channel label, e.g. "5: itemId" for one channel or "5..8: itemId" for a
        /// range.
        /// </summary>
        public static String CreateChannelTreeNodeTitle(ChannelDesc ch)
        {
            if (ch.DriverIndexFirst == ch.DriverIndexLast)
            {
                return ch.DriverIndexFirst + ": " + ch.ItemId;
            }
            else
            {
                return ch.DriverIndexFirst + ".." + ch.DriverIndexLast + ": " + ch.ItemId;
            }
        }

        /// <summary>
        /// Each expansion of a group discards its child nodes, the placeholder included, and
        /// rebuilds them from gr.Channels, so the tree follows the list order and each channel's
        /// treeNode points at its current node. Image index 1 is used for both the normal and the
        /// selected state.
        /// </summary>
        private void treePar_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node == ServerTreeElem)
                return;
            if (e.Node.Tag is ChannelsGroup)
            {
                ChannelsGroup gr = e.Node.Tag as ChannelsGroup;
                e.Node.Nodes.Clear();
                foreach (ChannelDesc ch in gr.Channels)
                {
                    TreeNode chTn = new TreeNode(CreateChannelTreeNodeTitle(ch), 1, 1);
                    ch.treeNode = chTn;
                    chTn.Tag = ch;
                    e.Node.Nodes.Add(chTn);
                }
            }
        }

        /// <summary>
        /// Updates the toolbar for the node and shows the matching object in propertyPar. The grid
        /// is cleared first, so a node with no recognized tag, such as a placeholder, leaves it
        /// empty instead of showing the previous object.
        /// </summary>
        public void ParTreeSelect(TreeNode node)
        {
            UpdateGroupTools(node);
            toolDeleteItem.Enabled = node.Tag is ChannelDesc;
            propertyPar.SelectedObject = null;
            if (node == ServerTreeElem)
            {
                propertyPar.SelectedObject = Settings;
            }
            else
            {
                if (node.Tag is ChannelsGroup)
                {
                    (node.Tag as ChannelsGroup).UpdatePublishingInterval();
                    propertyPar.SelectedObject = node.Tag;
                }
                else if (node.Tag is ChannelDesc)
                {
                    ChannelDesc ch = node.Tag as ChannelDesc;
                    ch.UpdateSamplingIntervalEnable(ch.SamplingEnabled);
                    propertyPar.SelectedObject = node.Tag;
                }
            }
        }

        private void treePar_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ParTreeSelect(e.Node);
        }

        /// <summary>
        /// Groups added from the toolbar are always non-monitored and start empty; the placeholder
        /// child gives them an expand sign until BeforeExpand rebuilds them.
        /// </summary>
        private void toolAddGroup_Click(object sender, EventArgs e)
        {
            ChannelsGroup gr = new ChannelsGroup();
            gr.Monitored = false;
            TreeNode trNod = new TreeNode(GenGroupTreeTitleName(false));
            trNod.Tag = gr;
            gr.treeElem = trNod;

            trNod.Nodes.Add(new TreeNode());
            ServerTreeElem.Nodes.Add(trNod);
            ServerTreeElem.Expand();
        }

        /// <summary>
        /// Removing the tree node is enough to drop the group and its channels from the next save,
        /// because SavePar walks the tree; their channel numbers are not reused.
        /// </summary>
        private void toolDeleteGroup_Click(object sender, EventArgs e)
        {
            if (treePar.SelectedNode != null)
            {
                if (treePar.SelectedNode.Tag is ChannelsGroup)
                {
                    treePar.SelectedNode.Remove();
                }
            }
        }

        /// <summary>
        /// Save as: the chosen path is kept even if writing fails, so the next plain Save targets
        /// it again.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            if (saveFileDialogPar.ShowDialog() == DialogResult.OK)
            {
                ParFilePath = saveFileDialogPar.FileName;
                String ErrorString;
                if (SavePar(ParFilePath, out ErrorString) == 0)
                    MessageBox.Show(Lan("Error writing parameter file.", "Chyba při zápisu parametrického souboru.") + "\n" + ErrorString,
                        (Language == 1029) ? "Parametrický soubor" : "Parameter file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the blocking CoreClientUtils.SelectEndpoint on a thread-pool thread so the UI
        /// thread stays free while ConnectToServer awaits it.
        /// </summary>
        Task<EndpointDescription> SelectEndpointAsync(string url, bool security)
        {
            return Task.Run<EndpointDescription>(() =>
            {
                return CoreClientUtils.SelectEndpoint(url, security, -1);
            });
        }

        /// <summary>
        /// Appends one error to ErrorString, which must not be null; a non-empty string first gets
        /// ", ", then the status code text, then ": " with the localized text or, when that is
        /// empty, the exception message. Two calls give "A: text1, B: text2".
        /// </summary>
        static public void ParseServiceResultException(ServiceResultException er, ref String ErrorString)
        {
            if (ErrorString.Length > 0)
                ErrorString += ", ";

            StringBuilder sb = new StringBuilder("");
            Endpoint.StatusCode2TextAppend(er.StatusCode, ref sb, true);

            ErrorString += sb;

            String LocString = "";

            if (er.LocalizedText != null)
            {
                LocString = er.LocalizedText.ToString();
                if (LocString.Length > 0)
                {
                    ErrorString += ": ";
                    ErrorString += er.LocalizedText.ToString();
                }
            }
            if (LocString.Length == 0)
            {
                if (er.Message.Length > 0)
                {
                    ErrorString += ": ";
                    ErrorString += er.Message;
                }
            }
        }

        /// <summary>
        /// Browses all descriptions, follows continuation points until the server has no more
        /// references, and repeats rounds for nodes refused with BadNoContinuationPoints. Other bad
        /// results are dropped, so the returned collection holds only what succeeded; on an
        /// exception it returns null, or with throwOnError rethrows it wrapped in a
        /// ServiceResultException.
        /// </summary>
        public static ReferenceDescriptionCollection BrowseOPCInternal(Session session, BrowseDescriptionCollection nodesToBrowse, bool throwOnError)
        {
            try
            {
                ReferenceDescriptionCollection references = new ReferenceDescriptionCollection();

                while (nodesToBrowse.Count > 0)
                {
                    BrowseDescriptionCollection unprocessedOperations = new BrowseDescriptionCollection();
                    BrowseResultCollection results = null;
                    DiagnosticInfoCollection diagnosticInfos = null;

                    // Asks for up to 1000 references per node in each call; any remainder is
                    // fetched through the continuation points handled below.
                    ResponseHeader responseHeader = session.Browse(
                        null,
                        null,
                        1000,
                        nodesToBrowse,
                        out results,
                        out diagnosticInfos);

                    // These checks throw when the server returns a different number of results or
                    // diagnostics than requested, which sends control to the catch.
                    ClientBase.ValidateResponse(results, nodesToBrowse);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToBrowse);

                    ByteStringCollection continuationPoints = new ByteStringCollection();
                    for (int ii = 0; ii < nodesToBrowse.Count; ii++)
                    {
                        // check for error.
                        if (StatusCode.IsBad(results[ii].StatusCode))
                        {
                            // this error indicates that the server does not have enough simultaneously active 
                            // continuation points. This request will need to be resent after the other operations
                            // have been completed and their continuation points released.          
                            if (results[ii].StatusCode == StatusCodes.BadNoContinuationPoints)
                            {
                                unprocessedOperations.Add(nodesToBrowse[ii]);
                                continue;
                            }
                            // Any other bad status drops the node, which then contributes no
                            // references.
                            continue;
                        }

                        // check if all references have been fetched.
                        if (results[ii].References.Count == 0)
                        {
                            continue;
                        }

                        // save results.
                        references.AddRange(results[ii].References);

                        // check for continuation point.
                        if (results[ii].ContinuationPoint != null)
                        {
                            continuationPoints.Add(results[ii].ContinuationPoint);
                        }
                    }

                    // process continuation points.
                    ByteStringCollection revisedContinuationPoints = new ByteStringCollection();

                    while (continuationPoints.Count > 0)
                    {
                        // With release set to false, BrowseNext returns the next batch for each
                        // continuation point instead of freeing it.
                        session.BrowseNext(
                            null,
                            false,
                            continuationPoints,
                            out results,
                            out diagnosticInfos);

                        ClientBase.ValidateResponse(results, continuationPoints);
                        ClientBase.ValidateDiagnosticInfos(diagnosticInfos, continuationPoints);

                        for (int ii = 0; ii < continuationPoints.Count; ii++)
                        {
                            // check for error.
                            if (StatusCode.IsBad(results[ii].StatusCode))
                            {
                                continue;
                            }

                            // check if all references have been fetched.
                            if (results[ii].References.Count == 0)
                            {
                                continue;
                            }

                            // save results.
                            references.AddRange(results[ii].References);

                            // check for continuation point.
                            if (results[ii].ContinuationPoint != null)
                            {
                                revisedContinuationPoints.Add(results[ii].ContinuationPoint);
                            }
                        }

                        // check if browsing must continue;
                        continuationPoints = revisedContinuationPoints;
                        revisedContinuationPoints = new ByteStringCollection();
                    }
                    // check if unprocessed results exist.
                    nodesToBrowse = unprocessedOperations;
                }

                // return complete list.
                return references;
            }
            catch (Exception e)
            {
                // BrowseOPC passes false, so a failed browse yields null and AddItemsToOPCTree
                // adds nothing.
                if (throwOnError)
                {
                    throw new ServiceResultException(e, StatusCodes.BadUnexpectedError);
                }

                return null;
            }
        }

        /// <summary>
        /// Replaces the children in nodes, the placeholder included, with the Objects and Variables
        /// reachable from sourceId. Two descriptions are browsed together, one over Aggregates with
        /// subtypes such as HasComponent and HasProperty and one over Organizes, and their
        /// references are listed in that order.
        /// </summary>
        private void BrowseOPC(NodeId sourceId, TreeNodeCollection nodes)
        {
            nodes.Clear();

            BrowseDescription nodeToBrowse1 = new BrowseDescription();

            nodeToBrowse1.NodeId = sourceId;
            nodeToBrowse1.BrowseDirection = BrowseDirection.Forward;
            nodeToBrowse1.ReferenceTypeId = ReferenceTypeIds.Aggregates;
            nodeToBrowse1.IncludeSubtypes = true;
            // Only Objects and Variables are returned.
            nodeToBrowse1.NodeClassMask = (uint)(NodeClass.Object | NodeClass.Variable);  // bity objekt a promena
            nodeToBrowse1.ResultMask = (uint)BrowseResultMask.All;

            BrowseDescription nodeToBrowse2 = new BrowseDescription();

            nodeToBrowse2.NodeId = sourceId;
            nodeToBrowse2.BrowseDirection = BrowseDirection.Forward;
            nodeToBrowse2.ReferenceTypeId = ReferenceTypeIds.Organizes;
            nodeToBrowse2.IncludeSubtypes = true;
            nodeToBrowse2.NodeClassMask = (uint)(NodeClass.Object | NodeClass.Variable);  // bity objekt a promena
            nodeToBrowse2.ResultMask = (uint)BrowseResultMask.All;

            BrowseDescriptionCollection nodesToBrowse =
                new BrowseDescriptionCollection();

            nodesToBrowse.Add(nodeToBrowse1);
            nodesToBrowse.Add(nodeToBrowse2);

            ReferenceDescriptionCollection references = Config.BrowseOPCInternal(UaSession, nodesToBrowse, false);
            AddItemsToOPCTree(references, nodes);
        }

        void AddItemsToOPCTree(ReferenceDescriptionCollection references, TreeNodeCollection nodes)
        {
            if (references != null)
            {
                // Adds at most 100 nodes per call. With 250 references, 100 nodes are added plus a
                // "<show next>" node carrying 150; selecting it adds 100 more and another one
                // carrying 50; selecting that adds the last 50.
                const int MAX_NODE_CNT = 100;
                for (int ii = 0; ii < references.Count && ii < MAX_NODE_CNT; ii++)
                {
                    NodeInfo ni = new NodeInfo();
                    ni.target = references[ii];

                    TreeNode tn = new TreeNode(Utils.Format("{0}", ni.target));

                    tn.Tag = ni;
                    // Every browsed node gets an empty child so it shows an expand sign;
                    // treeOPC_BeforeExpand browses its real children on demand.
                    tn.Nodes.Add(new TreeNode());

                    nodes.Add(tn);
                }


                if (references.Count > MAX_NODE_CNT)
                {
                    // RemoveRange shortens the passed collection in place, and that same
                    // collection is what the "<show next>" node keeps.
                    references.RemoveRange(0, MAX_NODE_CNT);

                    TreeNode tn = new TreeNode("<show next>");
                    BrowseNextCollection bn = new BrowseNextCollection();
                    bn.coll = references;
                    tn.Tag = bn;

                    tn.Nodes.Add(new TreeNode());
                    nodes.Add(tn);
                }
            }

        }
        /// <summary>
        /// ConnectToServer is async void, so this handler returns as soon as the connect awaits its
        /// first step.
        /// </summary>
        private async void toolStripButton5_Click(object sender, EventArgs e)
        {
            ConnectToServer();
        }


        /// <summary>
        /// Keep-alive events can come from sessions already replaced or closed, which are ignored;
        /// a bad status on the current session disconnects it. Invoke moves that work to the UI
        /// thread, since it clears controls and shows a message box. Any exception here is
        /// swallowed.
        /// </summary>
        private void Session_KeepAlive(Session session, KeepAliveEventArgs e)
        {
            try
            {
                // check for events from discarded sessions.
                if (!Object.ReferenceEquals(session, UaSession))
                {
                    return;
                }

                // ignore good keep alive status.
                if (!Opc.Ua.ServiceResult.IsBad(e.Status))
                {
                    return;
                }

                // disconnect on communication error.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(Disconnected));
                    return;
                }

                Disconnected();
            }
            catch
            {
                // ignore error
            }
        }
        /// <summary>
        /// Does nothing without a session. Otherwise it closes the session and clears everything
        /// taken from it: the browse tree, the node grid, the add button and the disconnect button.
        /// </summary>
        void Disconnect()
        {
            if (UaSession != null)
            {
                UaSession.Close();
                UaSession = null;
                treeOPC.BeginUpdate();
                treeOPC.Nodes.Clear();
                treeOPC.EndUpdate();
                propertyOPC.SelectedObject = null;
                toolAddToPAR.Enabled = false;
                toolStripButton4.Enabled = false;

            }
        }

        /// <summary>
        /// Called when the server stops answering: it drops the session first and then tells the
        /// user, with the form as owner.
        /// </summary>
        void Disconnected()
        {
            Disconnect();
            MessageBox.Show(Config.MainConfigForm, "The connection to the server has been terminated.", "Connect error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// If no URL is set, the user is asked for one; a null URL from the dialog means cancel.
        /// While connecting, the form is disabled and a wait dialog is shown. Errors from every
        /// catch block are gathered into ErrorString and shown once, after which the form, connect
        /// button and cursor are restored and the dialog is disposed.
        /// </summary>
        private async void ConnectToServer()
        {
            String ErrorString = "";
            if (Settings._ServerURL == null || Settings._ServerURL == string.Empty)
            {
                ServerURL dlg = new ServerURL(Settings._ServerURL, Settings.Security);
                dlg.ShowDialog();
                if (dlg.URL == null)
                    return;

                Settings._ServerURL = dlg.URL;
                Settings.Security = dlg.Sec == true;
            }

            if (Settings._ServerURL == null || Settings._ServerURL == string.Empty)
            {
                MessageBox.Show(this, "Invalid server URL", "Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            WaitDialog WD = new WaitDialog();
            // Centres the wait dialog on the form, e.g. Left 100, Width 1152 and dialog width 300
            // give x = 100 + 576 - 150 = 526.
            WD.Location = new Point(Left + Width / 2 - WD.Width / 2  , Top + Height / 2 - WD.Height / 2);
            WD.Show();
            toolStripButton5.Enabled = false;
            Enabled = false;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                EndpointDescription endpointDescription = await SelectEndpointAsync(Settings._ServerURL.Trim(), Settings.Security);
                EndpointConfiguration endpointConfiguration = EndpointConfiguration.Create(appConfiguration);
                ConfiguredEndpoint configuredEndpoint = new ConfiguredEndpoint(null, endpointDescription, endpointConfiguration);
                UserIdentity uid = null;
                // An identity is built only when a user name or password is set; otherwise null is
                // passed and the session is opened anonymously.
                if (Settings.UserName != null || Settings.Password != null)
                {
                    uid = new UserIdentity(Settings.UserName, Settings.Password);
                }
                // A session still open is closed before the new one replaces it.
                Disconnect();
                // Session timeout is 60000 ms; updateBeforeConnect and checkDomain are both false
                // and no preferred locales are given.
                UaSession = await Session.Create(appConfiguration, configuredEndpoint, false, false, "ControlWebOpcUaClientConfiguratorSession", 60000, uid, null);
                // The handler is attached after UaSession is assigned, so its reference check
                // matches events from this session.
                UaSession.KeepAlive += Session_KeepAlive;
                toolStripButton4.Enabled = true;
                // The first level of the tree starts at the standard Objects folder.
                BrowseOPC(ObjectIds.ObjectsFolder, treeOPC.Nodes);
            }
            catch (AggregateException er)
            {
                // Each inner exception is cast to ServiceResultException, and its text joins the
                // combined message.
                foreach (var lw in er.InnerExceptions)
                {
                    ParseServiceResultException((ServiceResultException)lw, ref ErrorString);
                }
            }
            catch (ServiceResultException er)
            {
                ParseServiceResultException(er, ref ErrorString);
            }
            catch (Exception er)
            {
                ErrorString = er.Message;
            }
            Cursor.Current = Cursors.Default;
            if (ErrorString != "")
            {
                MessageBox.Show(this, ErrorString, "Connect error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Enabled = true;
            toolStripButton5.Enabled = true;
            WD.Hide();
            WD.Dispose();
        }

        /// <summary>
        /// Every expansion browses the node's children again, because BrowseOPC clears them first.
        /// Nodes with an absolute id are not browsed and lose their placeholder, so they show no
        /// children. "&lt;show next&gt;" nodes are handled on selection, not here.
        /// </summary>
        private void treeOPC_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {

            if (e.Node.Tag is NodeInfo)
            {
                Cursor.Current = Cursors.WaitCursor;
                NodeInfo ni = e.Node.Tag as NodeInfo;
                if ((ni.target != null) && (!ni.target.NodeId.IsAbsolute))
                {
                    BrowseOPC((NodeId)ni.target.NodeId, e.Node.Nodes);
                }
                else
                {
                    e.Node.Nodes.Clear();
                }
                Cursor.Current = Cursors.Default;
            }
        }


        /// <summary>
        /// Checks every Variable under these nodes and recurses into non-Variables, but only into
        /// levels already browsed: an unexpanded node holds just its placeholder, whose Tag is
        /// null, so nothing below it is reached. Update reads each node's class from the server.
        /// </summary>
        void CheckAllSubTree(TreeNodeCollection nodes)  // pro nahrani prvku do PAR
        {
            foreach (TreeNode tn in nodes)
            {
                if (tn.Tag is NodeInfo)
                {
                    NodeInfo ni = tn.Tag as NodeInfo;
                    NodeClass nodeClass;
                    ni.Update(UaSession, out nodeClass);
                    if (nodeClass == NodeClass.Variable)
                    {
                        tn.Checked = true;
                    }
                    else
                    {
                        CheckAllSubTree(tn.Nodes);
                    }
                }
            }
        }


        /// <summary>
        /// True while CheckAllSubTree sets Checked, so the BeforeCheck events it raises pass
        /// without asking again for every node.
        /// </summary>
        bool InCheckLoop = false;

        /// <summary>
        /// Only Variables can change their check state; placeholders and "&lt;show next&gt;" nodes
        /// are always refused. For an Object the user may instead check all Variables already
        /// loaded below it, while the Object itself stays unchecked because Cancel was already set.
        /// </summary>
        private void treeOPC_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (InCheckLoop)
                return;
            if (e.Node.Tag is NodeInfo)
            {
                NodeInfo ni = e.Node.Tag as NodeInfo;
                NodeClass nodeClass;
                ni.Update(UaSession, out nodeClass);
                if (nodeClass != NodeClass.Variable)
                    e.Cancel = true;
                if ((nodeClass == NodeClass.Object) &&
                    (MessageBox.Show(Config.MainConfigForm, Lan("Selected node can not be communicated. Do you want to sellect all child nodes.",
                    "Vybraný uzel není možné komunikovat. Přejete si vybrat všechny podřízené uzly."), Lan("Select", "Vybrat"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                {
                    InCheckLoop = true;
                    CheckAllSubTree(e.Node.Nodes);
                    InCheckLoop = false;
                    return;
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Selecting "&lt;show next&gt;" replaces it with the next page of references; selecting a
        /// browsed node reads its attributes, shows them in propertyOPC and enables Add only for a
        /// Variable.
        /// </summary>
        private void treeOPC_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node != null)
            {
                if (e.Node.Tag is BrowseNextCollection)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    var brn = e.Node.Tag as BrowseNextCollection;
                    ReferenceDescriptionCollection refs = brn.coll;
                    // The parent collection is taken before the node is removed, because Remove
                    // detaches the node from its parent. A top-level node's collection is the tree's.
                    TreeNodeCollection nodes = (e.Node.Parent != null) ? e.Node.Parent.Nodes : treeOPC.Nodes;
                    nodes.Remove(e.Node);
                    AddItemsToOPCTree(refs, nodes);
                    Cursor.Current = Cursors.Default;
                    return;
                }

                if (e.Node.Tag is NodeInfo)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    NodeClass nodeClass;
                    (e.Node.Tag as NodeInfo).Update(UaSession, out nodeClass);
                    propertyOPC.SelectedObject = e.Node.Tag;
                    toolAddToPAR.Enabled = nodeClass == NodeClass.Variable;
                    Cursor.Current = Cursors.Default;
                    return;
                }


            }
        }


        /// <summary>
        /// The add button works on the node whose attributes are in propertyOPC, i.e. the node last
        /// selected in treeOPC.
        /// </summary>
        private void toolAddToPAR_Click(object sender, EventArgs e)
        {
            if ((propertyOPC.SelectedObject != null) && (propertyOPC.SelectedObject is NodeInfo))
            {
                AddToPar(propertyOPC.SelectedObject as NodeInfo);
            }
        }

        /// <summary>
        /// Adds one Variable as a new channel; other node classes are ignored. treePar must have a
        /// selected node, because it decides the target group. Any exception, e.g. while reading
        /// the node, is reported with the node id and nothing is added.
        /// </summary>
        void AddToPar(NodeInfo ni)
        {
            String nodeId = "";
            try
            {
                nodeId = ni._NodeId;

                NodeClass nodeClass;
                ni.Update(UaSession, out nodeClass);
                if (nodeClass != NodeClass.Variable)
                    return;

                TControlWebValueType wtyp = TControlWebValueType.vtDString;

                // Read access makes the channel an input and write access an output, in the same
                // argument order ReadChannels uses.
                bool read = (ni.UserAccessLevelByte & AccessLevels.CurrentRead) != 0;
                bool write = (ni.UserAccessLevelByte & AccessLevels.CurrentWrite) != 0;

                if (!read && !write)
                {
                    MessageBox.Show(this, "The node " + ni._NodeId + " cannot be read or written.", "Add error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                UInt32 channelCount = 1;

                // Maps the node's built-in type to a channel type, e.g. UInt16 gives vtCardinal,
                // saved as "cardinal". Int64, UInt64 and Double all give vtLongReal, and any type
                // not listed gives vtDString.
                if (ni.UABuildInType == BuiltInType.Boolean)
                    wtyp = TControlWebValueType.vtBoolean;
                else if (ni.UABuildInType == BuiltInType.Byte)
                    wtyp = TControlWebValueType.vtShortCard;
                else if (ni.UABuildInType == BuiltInType.SByte)
                    wtyp = TControlWebValueType.vtShortInt;
                else if (ni.UABuildInType == BuiltInType.Double)
                    wtyp = TControlWebValueType.vtLongReal;
                else if (ni.UABuildInType == BuiltInType.Float)
                    wtyp = TControlWebValueType.vtReal;
                else if (ni.UABuildInType == BuiltInType.Int16)
                    wtyp = TControlWebValueType.vtInteger;
                else if (ni.UABuildInType == BuiltInType.Int32)
                    wtyp = TControlWebValueType.vtLongInt;
                else if (ni.UABuildInType == BuiltInType.Int64)
                    wtyp = TControlWebValueType.vtLongReal;
                else if (ni.UABuildInType == BuiltInType.String)
                    wtyp = TControlWebValueType.vtDString;
                else if (ni.UABuildInType == BuiltInType.UInt16)
                    wtyp = TControlWebValueType.vtCardinal;
                else if (ni.UABuildInType == BuiltInType.UInt32)
                    wtyp = TControlWebValueType.vtLongCard;
                else if (ni.UABuildInType == BuiltInType.UInt64)
                    wtyp = TControlWebValueType.vtLongReal;
                else if (ni.UABuildInType == BuiltInType.LocalizedText)
                    wtyp = TControlWebValueType.vtDString;
                else if (ni.UABuildInType == BuiltInType.ExpandedNodeId)
                    wtyp = TControlWebValueType.vtDString;
                else if (ni.UABuildInType == BuiltInType.NodeId)
                    wtyp = TControlWebValueType.vtDString;
                else if (ni.UABuildInType == BuiltInType.QualifiedName)
                    wtyp = TControlWebValueType.vtDString;
                else if (ni.UABuildInType == BuiltInType.ExtensionObject)
                    wtyp = TControlWebValueType.vtShortCard;
                else
                    wtyp = TControlWebValueType.vtDString;



                // An ExtensionObject channel is read-only, and its width is the length of the
                // array in the object's body.
                if (ni.UABuildInType == BuiltInType.ExtensionObject)
                    write = false;

                if (ni.UABuildInType == BuiltInType.ExtensionObject)
                    channelCount = (uint)((ni.ItemValue as ExtensionObject).Body as Array).Length;
                else
                if (ni.ItemValue != null && ni.ItemValue is System.Array)
                {
                    if (ni.ValueRankInt == ValueRanks.Any ||
                      ni.ValueRankInt == ValueRanks.ScalarOrOneDimension ||
                      ni.ValueRankInt == ValueRanks.OneDimension ||
                      ni.ValueRankInt == ValueRanks.TwoDimensions)
                    {
                        channelCount = (uint)(ni.ItemValue as Array).Length;
                    }
                }
                // Channels continue after the highest number in use: with LastchannelNumber 10 and
                // a 5-element array the new entry covers 11..15, and LastchannelNumber becomes 15.
                ChannelDesc ch = new ChannelDesc(wtyp, read, write, (uint)(LastchannelNumber + 1), channelCount, ni._NodeId);

                LastchannelNumber += (int)channelCount;

                ChannelsGroup gr = null;
                TreeNode groupNode = null;
                // A selected channel adds to its parent group and a selected group adds to itself;
                // any other selection, normally the server node, gets a new non-monitored group
                // under ServerTreeElem, which is created first if missing.
                if (treePar.SelectedNode.Tag is ChannelDesc)
                {
                    groupNode = treePar.SelectedNode.Parent;
                    gr = (ChannelsGroup)treePar.SelectedNode.Parent.Tag;
                }
                else if (treePar.SelectedNode.Tag is ChannelsGroup)
                {
                    groupNode = treePar.SelectedNode;
                    gr = (ChannelsGroup)treePar.SelectedNode.Tag;
                }
                else
                {
                    if (ServerTreeElem == null)
                    {
                        ServerTreeElem = new TreeNode(Lan("UA Server ", "UA Server "));
                        treePar.Nodes.Add(ServerTreeElem);
                    }
                    gr = new ChannelsGroup();
                    gr.Monitored = false;

                    groupNode = new TreeNode(GenGroupTreeTitleName(false));
                    groupNode.Tag = gr;
                    gr.treeElem = groupNode;
                    ServerTreeElem.Nodes.Add(groupNode);
                }
                gr.Channels.Add(ch);
                ch.UpdateSamplingIntervalEnable(gr.Monitored);

                TreeNode channelNode = new TreeNode(CreateChannelTreeNodeTitle(ch), 1, 1);
                ch.treeNode = channelNode;
                channelNode.Tag = ch;
                groupNode.Nodes.Add(channelNode);
                groupNode.Expand();
                // Adding from the server node selects the new group; otherwise the new channel is
                // selected. The next add then uses that channel's parent, so repeated adds stay in
                // one group. Expanding a collapsed group rebuilt its channel nodes, hence ch.treeNode.
                if (treePar.SelectedNode == ServerTreeElem)
                {
                    treePar.SelectedNode = groupNode;
                }
                else
                {
                    treePar.SelectedNode = ch.treeNode;
                }
            }
            catch
            {
                MessageBox.Show(this, "Can not read node information " + nodeId, "Read error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Discards the current configuration without a save prompt.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            CreateNewPar();
        }

        /// <summary>
        /// Save uses the current path and asks for one only when none is set; a cancelled dialog
        /// writes nothing.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            if (ParFilePath == null)
            {
                if (saveFileDialogPar.ShowDialog() != DialogResult.OK)
                    return;
                ParFilePath = saveFileDialogPar.FileName;
            }
            String ErrorString;
            if (SavePar(ParFilePath, out ErrorString) == 0)
                MessageBox.Show(Lan("Error writing parameter file.", "Chyba při zápisu parametrického souboru.") + "\n" + ErrorString,
                    (Language == 1029) ? "Parametrický soubor" : "Parameter file", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            if (openFileDialogPar.ShowDialog() == DialogResult.OK)
            {
                String ErrorString;
                // As at start, a file that fails to load is reported and an empty configuration
                // replaces what the failed load left.
                if (LoadPar(openFileDialogPar.FileName, out ErrorString) == 0)
                {
                    MessageBox.Show(Lan("Error reading parameter file.", "Chyba při čtení parametrického souboru.") + "\n" + ErrorString,
                        (Language == 1029) ? "Parametrický soubor" : "Parameter file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    CreateNewPar();
                }
            }
        }

        /// <summary>
        /// Starts this executable again with the argument "cert"; the "runas" verb asks the system
        /// to run it with elevated rights. The form does not wait for that process.
        /// </summary>
        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = Application.ExecutablePath;
            startInfo.Arguments = "cert";
            startInfo.Verb = "runas";

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = startInfo;
            process.Start();
        }

        /// <summary>
        /// Right after the form first appears, the URL dialog opens with the current settings
        /// filled in; confirming it connects, and cancelling leaves the form unconnected.
        /// </summary>
        private void Config_Shown(object sender, EventArgs e)       // per spustit connect okamzite po jeho otevreni
        {
            ServerURL dlg = new ServerURL(Settings._ServerURL, Settings.Security);
            dlg.ShowDialog();
            if (dlg.URL != null)
            {
                Settings._ServerURL = dlg.URL;
                Settings.Security = dlg.Sec == true;
                ConnectToServer();
            }
        }

        /// <summary>
        /// Drops the session without a message, unlike the keep-alive path.
        /// </summary>
        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// The channel is removed both from its group's list, which SavePar writes, and from the
        /// tree; its channel numbers are not reused.
        /// </summary>
        private void toolDeleteItem_Click(object sender, EventArgs e)
        {
            if ((treePar.SelectedNode.Tag is ChannelDesc) && (treePar.SelectedNode.Parent.Tag is ChannelsGroup))
            {
                ChannelDesc ch = treePar.SelectedNode.Tag as ChannelDesc;
                (treePar.SelectedNode.Parent.Tag as ChannelsGroup).Channels.Remove(ch);
                treePar.SelectedNode.Remove();
            }
        }

        /// <summary>
        /// Delete asks for confirmation. Removing a group's node drops the group from the next
        /// save, while a channel is removed both from its group's list and from the tree.
        /// </summary>
        private void treePar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (treePar.SelectedNode != null)
                {
                    if (treePar.SelectedNode.Tag is ChannelsGroup)
                    {
                        if (MessageBox.Show(Config.MainConfigForm, Lan("Are you sure you want to delete selected group", "Určitě chcete smazat vybranou skupinu"), Lan("Delete", "Smazat"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            treePar.SelectedNode.Remove();
                        }
                    }
                    else if ((treePar.SelectedNode.Tag is ChannelDesc) && (treePar.SelectedNode.Parent.Tag is ChannelsGroup))
                    {
                        if (MessageBox.Show(Config.MainConfigForm, Lan("Are you sure you want to delete selected channel", "Určitě chcete smazat vybraný kanál"), Lan("Delete", "Smazat"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            ChannelDesc ch = treePar.SelectedNode.Tag as ChannelDesc;
                            (treePar.SelectedNode.Parent.Tag as ChannelsGroup).Channels.Remove(ch);
                            treePar.SelectedNode.Remove();
                        }
                    }

                }
            }
        }
        private void treeOPC_DoubleClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Add all is enabled only while check boxes are shown, since it acts on the checked nodes.
        /// </summary>
        private void toolToggleCheckBoxes_Click(object sender, EventArgs e)       // toogle checkboxes
        {
            toolToggleCheckBoxes.Checked = !toolToggleCheckBoxes.Checked;
            toolAddAll.Enabled = toolToggleCheckBoxes.Checked;
            treeOPC.CheckBoxes = toolToggleCheckBoxes.Checked;
        }

        /// <summary>
        /// Adds checked nodes depth-first in tree order, visiting every loaded level. The first add
        /// from the server node creates a group and selects it, and each later add selects its new
        /// channel, so the whole batch lands in that one group. A node that fails shows its own
        /// message and the walk continues.
        /// </summary>
        private void AddAll_AddSubTree(TreeNodeCollection nodes)  // pro nahrani prvku do PAR
        {
            foreach (TreeNode tn in nodes)
            {
                if (tn.Tag is NodeInfo)
                {
                    if (tn.Checked)
                    {
                        AddToPar(tn.Tag as NodeInfo);
                    }
                    AddAll_AddSubTree(tn.Nodes);
                }
            }
        }

        /// <summary>
        /// Adds every checked browsed node in treeOPC to the parameter tree.
        /// </summary>
        private void toolAddAll_Click(object sender, EventArgs e)
        {
            AddAll_AddSubTree(treeOPC.Nodes);
        }
    }
}
