/*
 * Bridges a channel-numbered data interface to an OPC UA server through the OPC UA .NET client
 * library. Connect opens one session, and AddGroup creates a subscription per group. AddItem maps
 * one channel, or a run of consecutive channels for an array, onto one node, and UpdateGroup then
 * applies the subscription and reads each node's data type and value rank so that ReadS and WriteS
 * know how to convert values. The Items dictionary, keyed by channel number, is the state that the
 * notification handler, reads and writes all look up, and the CArrayInfo object shared by an
 * array's channels is what ties them into runs. Bad keep-alives start a reconnect that swaps
 * UaSession, and reads and writes are refused while it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Opc.Ua;
using Opc.Ua.Client;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// Endpoint overrides the calls of its base class. A working order is Connect, then AddGroup
    /// and AddItem for each group, then UpdateGroup for that group, and only then ReadS and WriteS,
    /// because those two depend on the built-in types UpdateGroup fills in. Before UpdateGroup
    /// runs, every item's built-in type is still the enum default BuiltInType.Null, so scalar
    /// writes convert to null and no channel is treated as an extension object.
    /// </summary>
    class Endpoint : CW_WCF.CwOpc
    {
        /// <summary>
        /// Supplied by the constructor and used twice in Connect, once to build the endpoint
        /// configuration and once to create the session.
        /// </summary>
        ApplicationConfiguration Configuration;
        /// <summary>
        /// Null until Connect succeeds and again after Disconnect. Session_ReconnectComplete may
        /// replace it with the session object handed back by the reconnect handler, so every read,
        /// write and UpdateGroup goes through this field rather than a stored copy.
        /// </summary>
        Opc.Ua.Client.Session UaSession;
        /// <summary>
        /// Holds CGroup objects. The position of a group in this list is the handle AddGroup
        /// returns, and AddItem and UpdateGroup index it with that handle after testing it against
        /// Count.
        /// </summary>
        ArrayList Groups = new ArrayList(0);
        /// <summary>
        /// Set while a SessionReconnectHandler is working and cleared when it completes. While it
        /// is set, Session_KeepAlive stops counting failures, and ReadS and WriteS return false
        /// without touching the session.
        /// </summary>
        private SessionReconnectHandler ReconnectHandler;
        /// <summary>
        /// Counts consecutive bad keep-alives seen while no reconnect is running. A good keep-alive
        /// and a completed reconnect both set it back to 0.
        /// </summary>
        private int KeepAliveErrors;
        /// <summary>
        /// Guards KeepAliveErrors, ReconnectHandler and the session swap between the keep-alive and
        /// reconnect callbacks.
        /// </summary>
        private readonly object KeepAliveLock = new object();

        /// <summary>
        /// One CArrayInfo is created per array in AddItem and shared by all CItem objects of that
        /// array. Reference equality of this object, not a comparison of channel numbers, decides
        /// whether two channels belong to the same array in the notification handler, UpdateGroup,
        /// ReadS and WriteS. FirstChannel and LastChannel are both inclusive.
        /// </summary>
        public class CArrayInfo
        {
            public int FirstChannel = 0;
            public int LastChannel = 0;
            /// <summary>
            /// Starts as ValueRanks.Any and is overwritten by UpdateGroup with the rank the server
            /// reports for an array node, unless that rank is Scalar.
            /// </summary>
            public int ValueRank = ValueRanks.Any;
        }

        /// <summary>
        /// Node-level type data. AddItem creates one per call, so all channels of an array share
        /// it. builtInType stays at its enum default, BuiltInType.Null, until UpdateGroup reads the
        /// node's DataType attribute.
        /// </summary>
        public class CItemInfo
        {
            public BuiltInType builtInType;
            /// <summary>
            /// Set by UpdateGroup only for nodes whose built-in type is ExtensionObject. WriteS
            /// changes its byte body in place and writes the same object back, so each later write
            /// starts from the bytes left by the previous one.
            /// </summary>
            public ExtensionObject ExtensionObjectValue;
        }
        /// <summary>
        /// One CItem per channel. The channels of one array share sourceId, monitoredItem, itemInfo
        /// and arrayInfo and differ only in ChannelNumber and ArrayIndex.
        /// </summary>
        public class CItem
        {
            /// <summary>
            /// The only constructor overwrites this default with the channel number passed in.
            /// </summary>
            public int ChannelNumber = Int32.MaxValue;
            /// <summary>
            /// Null when the item's group has no subscription; such items are reached only through
            /// ReadS and WriteS, never through notifications.
            /// </summary>
            public MonitoredItem monitoredItem = null;
            public NodeId sourceId = null;
            /// <summary>
            /// Zero-based position of this channel inside its array, equal to ChannelNumber minus
            /// FirstChannel. ReadS and WriteS put it into IndexRange. Scalars leave it at 0.
            /// </summary>
            public int ArrayIndex;
            public CArrayInfo arrayInfo = null;
            public CItemInfo itemInfo = null;
            /// <summary>
            /// Last value WriteS received for this channel, possibly replaced by its clamped value.
            /// Whole-array writes take it for every channel of the array, including channels that
            /// are not part of the current request.
            /// </summary>
            public Object WriteValue = null;
            public CItem(int _ChannelNumber, NodeId _sourceId, MonitoredItem _monitoredItem, CItemInfo _itemInfo)
            {
                ChannelNumber = _ChannelNumber;
                monitoredItem = _monitoredItem;
                sourceId = _sourceId;
                itemInfo = _itemInfo;
            }
        }
        /// <summary>
        /// A group is one subscription plus the CItem objects added to it. Items keeps them in
        /// AddItem order, and the channels of one array are added back to back, which is what lets
        /// UpdateGroup treat a run of items sharing one CArrayInfo as a single node.
        /// </summary>
        public class CGroup
        {
            public Subscription GroupSubscription = null;
            public ArrayList Items = new ArrayList(0);
            /// <summary>
            /// The session is used only to copy default settings and to attach the subscription;
            /// the group keeps no reference to it.
            /// </summary>
            public CGroup(Opc.Ua.Client.Session session, int interval)
            {
                // An interval of -1 makes a group with no subscription. Its items are then only
                // read and written on request, never reported.
                if (interval != -1)
                {
                    // The copy starts from the session's default subscription settings, and the
                    // lines below then override publishing, keep-alive, lifetime, notification
                    // batch size and priority.
                    GroupSubscription = new Subscription(session.DefaultSubscription);
                    // An interval of 0 still creates the subscription but with publishing
                    // disabled, so no changes are pushed.
                    GroupSubscription.PublishingEnabled = (interval > 0);
                    GroupSubscription.PublishingInterval = interval;
                    // KeepAliveCount and LifetimeCount are counted in publishing intervals. With
                    // an interval of 500 ms, the server sends an empty keep-alive publish after 10
                    // quiet intervals, about 5 s, and may drop the subscription after 100
                    // intervals, about 50 s, without publish requests from the client.
                    GroupSubscription.KeepAliveCount = 10;
                    GroupSubscription.LifetimeCount = 100;
                    // At most 1000 notifications go into one publish response; further changes are
                    // carried by later responses.
                    GroupSubscription.MaxNotificationsPerPublish = 1000;
                    GroupSubscription.Priority = 100;
                    // The subscription is added to the session before Create, because Create sends
                    // its request through the session it belongs to.
                    session.AddSubscription(GroupSubscription);
                    GroupSubscription.Create();
                }
            }

        }
        /// <summary>
        /// Channel numbers are global to the endpoint, not per group: the key is the channel alone,
        /// so a number cannot be used in two groups. Filled only by AddItem and emptied by
        /// pCMD_ClearItems.
        /// </summary>
        Dictionary<int, CItem> Items = new Dictionary<int, CItem>();

        /// <summary>
        /// Connect replaces this with a new delegate each time, and AddItem attaches whatever
        /// delegate is current when the item is added.
        /// </summary>
        public MonitoredItemNotificationEventHandler m_MonitoredItem_Notification;
        /// <summary>
        /// Only stores the configuration. No network activity happens until Connect.
        /// </summary>
        public Endpoint(ApplicationConfiguration c)
        {
            Configuration = c;
            System.Resources.ResourceManager Rec = new System.Resources.ResourceManager("CwOpcUaEndpoint.Internal", typeof(Certificates).Assembly);
        }
        /// <summary>
        /// Builds a fresh builder holding one of two translations. Callers append it to their error
        /// text, so Language affects only the short labels written by UpdateGroup, while
        /// StatusCode2TextAppend stays in English.
        /// </summary>
        private StringBuilder Error(string en, string cz)
        {
            // Language 1029 selects the Czech text; any other value gives English.
            if (Language == 1029)
                return new StringBuilder(cz); else
                return new StringBuilder(en);

        }
        /// <summary>
        /// Language identifier set by the host and read only in Error; the default 0 gives English.
        /// </summary>
        public int Language = 0;
        /// <summary>
        /// Turns OPC UA types that the transport side carries as text into strings. Everything
        /// else, including numbers, strings, arrays and null, is returned unchanged.
        /// </summary>
        private object Object2TransportObject(object o)
        {
            if (o is LocalizedText)
            {
                LocalizedText t = (LocalizedText)o;
                // A LocalizedText is sent as "locale:text". CreateLocalizedText splits it back at
                // the first colon.
                return "" + t.Locale + ":" + t.Text;
            }
            // Node identifiers and qualified names are sent as their string form, which
            // ValueCw2OPC parses back on write.
            if (o is QualifiedName || o is NodeId || o is ExpandedNodeId)
            {
                return o.ToString();
            }
            return o;
        }
        /// <summary>
        /// Runs on a client library thread for every data change of a monitored item created by
        /// AddItem and forwards the value to the host by channel number. Any exception, for example
        /// from a channel no longer in Items after pCMD_ClearItems, is caught and logged inside the
        /// handler.
        /// </summary>
        private void MonitoredItem_Notification(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e)
        {
            try
            {
                // The as cast yields null for any other notification type, and the member access
                // that follows then throws into the catch below.
                MonitoredItemNotification notification = e.NotificationValue as MonitoredItemNotification;
                if (notification.Value.Value is Array)
                {
                    Array a = notification.Value.Value as Array;
                    // The handle holds the channel number set in AddItem. For arrays it is the
                    // first channel of the array. A scalar channel takes the first element only.
                    int ChN = (int)monitoredItem.Handle;
                    int Idx = 0;
                    // An array notification is spread over consecutive channels starting at
                    // the item's handle, which is the array's first channel. Element Idx goes
                    // to channel Handle + Idx for as long as the array has elements and the
                    // channel still belongs to the same array. Channels past the end of the
                    // array are never reached.
                    for (CItem i = Items[ChN]; Idx < a.Length && (Idx == 0 || i.arrayInfo != null) && i.arrayInfo == Items[ChN].arrayInfo; Idx++, ChN++)
                    {
                        // One call is made per channel, and each element passes through
                        // Object2TransportObject first, so a LocalizedText element arrives as its
                        // locale:text string.
                        CW_WCF.CwOpcService.CwService.OnChangeNotification(ChN, Object2TransportObject(a.GetValue(Idx)));
                    }
                }
                else CW_WCF.CwOpcService.CwService.OnChangeNotification((int)monitoredItem.Handle, Object2TransportObject(notification.Value.Value));
            }
            catch (Exception ex)
            {
                OutDebug("[Endpoint] MonitoredItem Notification ERROR:" + ex.ToString());
            }
            // Reached both after success and after a caught error.
            OutDebug("[Endpoint] MonitoredItem Notification END");
        }

        /// <summary>
        /// Appends English text for one OPC UA status code, for use by Connect, UpdateGroup and
        /// QueryErrorCode; Language has no effect here. With AddComma true and a builder already
        /// holding "Bad read", a call with 0x800A0000 leaves "Bad read, The operation timed out".
        /// </summary>
        public static void StatusCode2TextAppend(uint err, ref StringBuilder ErrorString, bool AddComma = true)
        {
            // A comma is added only between entries. The first entry in an empty builder gets
            // none.
            if (AddComma)
                if (ErrorString.Length > 0)
                {
                    ErrorString.Append(", ");
                };
            // Matching is on the exact 32-bit code, so a code with any info bits set in its low 16
            // bits matches no case. An unknown code appends nothing, apart from a possible
            // separator.
            switch (err)
            {
                case 0x80010000:
                    {
                        ErrorString.Append("An unexpected error occurred.");
                    }
                    break;
                case 0x80020000:
                    {
                        ErrorString.Append("An internal error occurred as a result of a programming or configuration error");
                    }
                    break;
                case 0x80030000:
                    {
                        ErrorString.Append("Not enough memory to complete the operation");
                    }
                    break;
                case 0x80040000:
                    {
                        ErrorString.Append("An operating system resource is not available");
                    }
                    break;
                case 0x80050000:
                    {
                        ErrorString.Append("A low level communication error occurred");
                    }
                    break;
                case 0x80060000:
                    {
                        ErrorString.Append("Encoding halted because of invalid data in the objects being serialized");
                    }
                    break;
                case 0x80070000:
                    {
                        ErrorString.Append("Decoding halted because of invalid data in the stream");
                    }
                    break;
                case 0x80080000:
                    {
                        ErrorString.Append("The message encoding/decoding limits imposed by the stack have been exceeded");
                    }
                    break;
                case 0x80B80000:
                    {
                        ErrorString.Append("The request message size exceeds limits set by the server");
                    }
                    break;
                case 0x80B90000:
                    {
                        ErrorString.Append("The response message size exceeds limits set by the client");
                    }
                    break;
                case 0x80090000:
                    {
                        ErrorString.Append("An unrecognized response was received from the server");
                    }
                    break;
                case 0x800A0000:
                    {
                        ErrorString.Append("The operation timed out");
                    }
                    break;
                case 0x800B0000:
                    {
                        ErrorString.Append("The server does not support the requested service");
                    }
                    break;
                case 0x800C0000:
                    {
                        ErrorString.Append("The operation was cancelled because the application is shutting down");
                    }
                    break;
                case 0x800D0000:
                    {
                        ErrorString.Append("The operation could not complete because the client is not connected to the server");
                    }
                    break;
                case 0x800E0000:
                    {
                        ErrorString.Append("The server has stopped and cannot process any requests");
                    }
                    break;
                case 0x800F0000:
                    {
                        ErrorString.Append("There was nothing to do because the client passed a list of operations with no elements");
                    }
                    break;
                case 0x80100000:
                    {
                        ErrorString.Append("The request could not be processed because it specified too many operations");
                    }
                    break;
                case 0x80DB0000:
                    {
                        ErrorString.Append("The request could not be processed because there are too many monitored items in the subscription");
                    }
                    break;
                case 0x80110000:
                    {
                        ErrorString.Append("The extension object cannot be (de)serialized because the data type id is not recognized");
                    }
                    break;
                case 0x80120000:
                    {
                        ErrorString.Append("The certificate provided as a parameter is not valid");
                    }
                    break;
                case 0x80130000:
                    {
                        ErrorString.Append("An error occurred verifying security");
                    }
                    break;
                case 0x81140000:
                    {
                        ErrorString.Append("The certificate does not meet the requirements of the security policy");
                    }
                    break;
                case 0x80140000:
                    {
                        ErrorString.Append("The certificate has expired or is not yet valid");
                    }
                    break;
                case 0x80150000:
                    {
                        ErrorString.Append("An issuer certificate has expired or is not yet valid");
                    }
                    break;
                case 0x80160000:
                    {
                        ErrorString.Append("The HostName used to connect to a server does not match a HostName in the certificate");
                    }
                    break;
                case 0x80170000:
                    {
                        ErrorString.Append("The URI specified in the ApplicationDescription does not match the URI in the certificate");
                    }
                    break;
                case 0x80180000:
                    {
                        ErrorString.Append("The certificate may not be used for the requested operation");
                    }
                    break;
                case 0x80190000:
                    {
                        ErrorString.Append("The issuer certificate may not be used for the requested operation");
                    }
                    break;
                case 0x801A0000:
                    {
                        ErrorString.Append("The certificate is not trusted");
                    }
                    break;
                case 0x801B0000:
                    {
                        ErrorString.Append("It was not possible to determine if the certificate has been revoked");
                    }
                    break;
                case 0x801C0000:
                    {
                        ErrorString.Append("It was not possible to determine if the issuer certificate has been revoked");
                    }
                    break;
                case 0x801D0000:
                    {
                        ErrorString.Append("The certificate has been revoked");
                    }
                    break;
                case 0x801E0000:
                    {
                        ErrorString.Append("The issuer certificate has been revoked");
                    }
                    break;
                case 0x810D0000:
                    {
                        ErrorString.Append("The certificate chain is incomplete");
                    }
                    break;
                case 0x801F0000:
                    {
                        ErrorString.Append("User does not have permission to perform the requested operation");
                    }
                    break;
                case 0x80200000:
                    {
                        ErrorString.Append("The user identity token is not valid");
                    }
                    break;
                case 0x80210000:
                    {
                        ErrorString.Append("The user identity token is valid but the server has rejected it");
                    }
                    break;
                case 0x80220000:
                    {
                        ErrorString.Append("The specified secure channel is no longer valid");
                    }
                    break;
                case 0x80230000:
                    {
                        ErrorString.Append("The timestamp is outside the range allowed by the server");
                    }
                    break;
                case 0x80240000:
                    {
                        ErrorString.Append("The nonce does appear to be not a random value or it is not the correct length");
                    }
                    break;
                case 0x80250000:
                    {
                        ErrorString.Append("The session id is not valid");
                    }
                    break;
                case 0x80260000:
                    {
                        ErrorString.Append("The session was closed by the client");
                    }
                    break;
                case 0x80270000:
                    {
                        ErrorString.Append("The session cannot be used because ActivateSession has not been called");
                    }
                    break;
                case 0x80280000:
                    {
                        ErrorString.Append("The subscription id is not valid");
                    }
                    break;
                case 0x802A0000:
                    {
                        ErrorString.Append("The header for the request is missing or invalid");
                    }
                    break;
                case 0x802B0000:
                    {
                        ErrorString.Append("The timestamps to return parameter is invalid");
                    }
                    break;
                case 0x802C0000:
                    {
                        ErrorString.Append("The request was cancelled by the client");
                    }
                    break;
                case 0x80E50000:
                    {
                        ErrorString.Append("Too many arguments were provided");
                    }
                    break;
                case 0x810E0000:
                    {
                        ErrorString.Append("The server requires a license to operate in general or to perform a service or operation, but existing license is expired");
                    }
                    break;
                case 0x810F0000:
                    {
                        ErrorString.Append("The server has limits on number of allowed operations / objects, based on installed licenses, and these limits where exceeded");
                    }
                    break;
                case 0x81100000:
                    {
                        ErrorString.Append("The server does not have a license which is required to operate in general or to perform a service or operation");
                    }
                    break;
                // This is the first code in the table whose top two bits are 00, the OPC UA Good
                // severity; Uncertain codes start with 01, such as 0x40BC0000, and Bad ones with
                // 10. Good and Uncertain codes produce text too, so a non-empty message alone does
                // not mean a failure.
                case 0x002D0000:
                    {
                        ErrorString.Append("The subscription was transferred to another session");
                    }
                    break;
                case 0x002E0000:
                    {
                        ErrorString.Append("The processing will complete asynchronously");
                    }
                    break;
                case 0x002F0000:
                    {
                        ErrorString.Append("Sampling has slowed down due to resource limitations");
                    }
                    break;
                case 0x00300000:
                    {
                        ErrorString.Append("The value written was accepted but was clamped");
                    }
                    break;
                case 0x80310000:
                    {
                        ErrorString.Append("Communication with the data source is defined, but not established, and there is no last known value available");
                    }
                    break;
                case 0x80320000:
                    {
                        ErrorString.Append("Waiting for the server to obtain values from the underlying data source");
                    }
                    break;
                case 0x80330000:
                    {
                        ErrorString.Append("The syntax of the node id is not valid");
                    }
                    break;
                case 0x80340000:
                    {
                        ErrorString.Append("The node id refers to a node that does not exist in the server address space");
                    }
                    break;
                case 0x80350000:
                    {
                        ErrorString.Append("The attribute is not supported for the specified Node");
                    }
                    break;
                case 0x80360000:
                    {
                        ErrorString.Append("The syntax of the index range parameter is invalid");
                    }
                    break;
                case 0x80370000:
                    {
                        ErrorString.Append("No data exists within the range of indexes specified");
                    }
                    break;
                case 0x80380000:
                    {
                        ErrorString.Append("The data encoding is invalid");
                    }
                    break;
                case 0x80390000:
                    {
                        ErrorString.Append("The server does not support the requested data encoding for the node");
                    }
                    break;
                case 0x803A0000:
                    {
                        ErrorString.Append("The access level does not allow reading or subscribing to the Node");
                    }
                    break;
                case 0x803B0000:
                    {
                        ErrorString.Append("The access level does not allow writing to the Node");
                    }
                    break;
                case 0x803C0000:
                    {
                        ErrorString.Append("The value was out of range");
                    }
                    break;
                case 0x803D0000:
                    {
                        ErrorString.Append("The requested operation is not supported");
                    }
                    break;
                case 0x803E0000:
                    {
                        ErrorString.Append("A requested item was not found or a search operation ended without success");
                    }
                    break;
                case 0x803F0000:
                    {
                        ErrorString.Append("The object cannot be used because it has been deleted");
                    }
                    break;
                case 0x80400000:
                    {
                        ErrorString.Append("Requested operation is not implemented");
                    }
                    break;
                case 0x80410000:
                    {
                        ErrorString.Append("The monitoring mode is invalid");
                    }
                    break;
                case 0x80420000:
                    {
                        ErrorString.Append("The monitoring item id does not refer to a valid monitored item");
                    }
                    break;
                case 0x80430000:
                    {
                        ErrorString.Append("The monitored item filter parameter is not valid");
                    }
                    break;
                case 0x80440000:
                    {
                        ErrorString.Append("The server does not support the requested monitored item filter");
                    }
                    break;
                case 0x80450000:
                    {
                        ErrorString.Append("A monitoring filter cannot be used in combination with the attribute specified");
                    }
                    break;
                case 0x80460000:
                    {
                        ErrorString.Append("A mandatory structured parameter was missing or null");
                    }
                    break;
                case 0x80470000:
                    {
                        ErrorString.Append("The event filter is not valid");
                    }
                    break;
                case 0x80480000:
                    {
                        ErrorString.Append("The content filter is not valid");
                    }
                    break;
                case 0x80C10000:
                    {
                        ErrorString.Append("An unregognized operator was provided in a filter");
                    }
                    break;
                case 0x80C20000:
                    {
                        ErrorString.Append("A valid operator was provided, but the server does not provide support for this filter operator");
                    }
                    break;
                case 0x80C30000:
                    {
                        ErrorString.Append("The number of operands provided for the filter operator was less then expected for the operand provided");
                    }
                    break;
                case 0x80490000:
                    {
                        ErrorString.Append("The operand used in a content filter is not valid");
                    }
                    break;
                case 0x80C40000:
                    {
                        ErrorString.Append("The referenced element is not a valid element in the content filter");
                    }
                    break;
                case 0x80C50000:
                    {
                        ErrorString.Append("The referenced literal is not a valid value");
                    }
                    break;
                case 0x804A0000:
                    {
                        ErrorString.Append("The continuation point provide is longer valid");
                    }
                    break;
                case 0x804B0000:
                    {
                        ErrorString.Append("The operation could not be processed because all continuation points have been allocated");
                    }
                    break;
                case 0x804C0000:
                    {
                        ErrorString.Append("The operation could not be processed because all continuation points have been allocated");
                    }
                    break;
                case 0x804D0000:
                    {
                        ErrorString.Append("The browse direction is not valid");
                    }
                    break;
                case 0x804E0000:
                    {
                        ErrorString.Append("The node is not part of the view");
                    }
                    break;
                case 0x81120000:
                    {
                        ErrorString.Append("The number was not accepted because of a numeric overflow");
                    }
                    break;
                case 0x804F0000:
                    {
                        ErrorString.Append("The ServerUri is not a valid URI");
                    }
                    break;
                case 0x80500000:
                    {
                        ErrorString.Append("No ServerName was specified");
                    }
                    break;
                case 0x80510000:
                    {
                        ErrorString.Append("No DiscoveryUrl was specified");
                    }
                    break;
                case 0x80520000:
                    {
                        ErrorString.Append("The semaphore file specified by the client is not valid");
                    }
                    break;
                case 0x80530000:
                    {
                        ErrorString.Append("The security token request type is not valid");
                    }
                    break;
                case 0x80540000:
                    {
                        ErrorString.Append("The security mode does not meet the requirements set by the server");
                    }
                    break;
                case 0x80550000:
                    {
                        ErrorString.Append("The security policy does not meet the requirements set by the server");
                    }
                    break;
                case 0x80560000:
                    {
                        ErrorString.Append("The server has reached its maximum number of sessions");
                    }
                    break;
                case 0x80570000:
                    {
                        ErrorString.Append("The user token signature is missing or invalid");
                    }
                    break;
                case 0x80580000:
                    {
                        ErrorString.Append("The signature generated with the client certificate is missing or invalid");
                    }
                    break;
                case 0x80590000:
                    {
                        ErrorString.Append("The client did not provide at least one software certificate that is valid and meets the profile requirements for the server");
                    }
                    break;
                case 0x80C60000:
                    {
                        ErrorString.Append("The server does not support changing the user identity assigned to the session");
                    }
                    break;
                case 0x805A0000:
                    {
                        ErrorString.Append("The request was cancelled by the client with the Cancel service");
                    }
                    break;
                case 0x805B0000:
                    {
                        ErrorString.Append("The parent node id does not to refer to a valid node");
                    }
                    break;
                case 0x805C0000:
                    {
                        ErrorString.Append("The reference could not be created because it violates constraints imposed by the data model");
                    }
                    break;
                case 0x805D0000:
                    {
                        ErrorString.Append("The requested node id was reject because it was either invalid or server does not allow node ids to be specified by the client");
                    }
                    break;
                case 0x805E0000:
                    {
                        ErrorString.Append("The requested node id is already used by another node");
                    }
                    break;
                case 0x805F0000:
                    {
                        ErrorString.Append("The node class is not valid");
                    }
                    break;
                case 0x80600000:
                    {
                        ErrorString.Append("The browse name is invalid");
                    }
                    break;
                case 0x80610000:
                    {
                        ErrorString.Append("The browse name is not unique among nodes that share the same relationship with the parent");
                    }
                    break;
                case 0x80620000:
                    {
                        ErrorString.Append("The node attributes are not valid for the node class");
                    }
                    break;
                case 0x80630000:
                    {
                        ErrorString.Append("The type definition node id does not reference an appropriate type node");
                    }
                    break;
                case 0x80640000:
                    {
                        ErrorString.Append("The source node id does not reference a valid node");
                    }
                    break;
                case 0x80650000:
                    {
                        ErrorString.Append("The target node id does not reference a valid node");
                    }
                    break;
                case 0x80660000:
                    {
                        ErrorString.Append("The reference type between the nodes is already defined");
                    }
                    break;
                case 0x80670000:
                    {
                        ErrorString.Append("The server does not allow this type of self reference on this node");
                    }
                    break;
                case 0x80680000:
                    {
                        ErrorString.Append("The reference type is not valid for a reference to a remote server");
                    }
                    break;
                case 0x80690000:
                    {
                        ErrorString.Append("The server will not allow the node to be deleted");
                    }
                    break;
                case 0x40BC0000:
                    {
                        ErrorString.Append("The server was not able to delete all target references");
                    }
                    break;
                case 0x806A0000:
                    {
                        ErrorString.Append("The server index is not valid");
                    }
                    break;
                case 0x806B0000:
                    {
                        ErrorString.Append("The view id does not refer to a valid view node");
                    }
                    break;
                case 0x80C90000:
                    {
                        ErrorString.Append("The view timestamp is not available or not supported");
                    }
                    break;
                case 0x80CA0000:
                    {
                        ErrorString.Append("The view parameters are not consistent with each other");
                    }
                    break;
                case 0x80CB0000:
                    {
                        ErrorString.Append("The view version is not available or not supported");
                    }
                    break;
                case 0x40C00000:
                    {
                        ErrorString.Append("The list of references may not be complete because the underlying system is not available");
                    }
                    break;
                case 0x00BA0000:
                    {
                        ErrorString.Append("The server should have followed a reference to a node in a remote server but did not. The result set may be incomplete");
                    }
                    break;
                case 0x80C80000:
                    {
                        ErrorString.Append("The provided Nodeid was not a type definition nodeid");
                    }
                    break;
                case 0x406C0000:
                    {
                        ErrorString.Append("One of the references to follow in the relative path references to a node in the address space in another server");
                    }
                    break;
                case 0x806D0000:
                    {
                        ErrorString.Append("The requested operation has too many matches to return");
                    }
                    break;
                case 0x806E0000:
                    {
                        ErrorString.Append("The requested operation requires too many resources in the server");
                    }
                    break;
                case 0x806F0000:
                    {
                        ErrorString.Append("The requested operation has no match to return");
                    }
                    break;
                case 0x80700000:
                    {
                        ErrorString.Append("The max age parameter is invalid");
                    }
                    break;
                case 0x80E60000:
                    {
                        ErrorString.Append("The operation is not permitted over the current secure channel");
                    }
                    break;
                case 0x80710000:
                    {
                        ErrorString.Append("The history details parameter is not valid");
                    }
                    break;
                case 0x80720000:
                    {
                        ErrorString.Append("The server does not support the requested operation");
                    }
                    break;
                case 0x80BD0000:
                    {
                        ErrorString.Append("The defined timestamp to return was invalid");
                    }
                    break;
                case 0x80730000:
                    {
                        ErrorString.Append("The server does not support writing the combination of value, status and timestamps provided");
                    }
                    break;
                case 0x80740000:
                    {
                        ErrorString.Append("The value supplied for the attribute is not of the same type as the attribute's value");
                    }
                    break;
                case 0x80750000:
                    {
                        ErrorString.Append("The method id does not refer to a method for the specified object");
                    }
                    break;
                case 0x80760000:
                    {
                        ErrorString.Append("The client did not specify all of the input arguments for the method");
                    }
                    break;
                case 0x81110000:
                    {
                        ErrorString.Append("The executable attribute does not allow the execution of the method");
                    }
                    break;
                case 0x80770000:
                    {
                        ErrorString.Append("The server has reached its  maximum number of subscriptions");
                    }
                    break;
                case 0x80780000:
                    {
                        ErrorString.Append("The server has reached the maximum number of queued publish requests");
                    }
                    break;
                case 0x80790000:
                    {
                        ErrorString.Append("There is no subscription available for this session");
                    }
                    break;
                case 0x807A0000:
                    {
                        ErrorString.Append("The sequence number is unknown to the server");
                    }
                    break;
                case 0x807B0000:
                    {
                        ErrorString.Append("The requested notification message is no longer available");
                    }
                    break;
                case 0x807C0000:
                    {
                        ErrorString.Append("The client of the current session does not support one or more Profiles that are necessary for the subscription");
                    }
                    break;
                case 0x80BF0000:
                    {
                        ErrorString.Append("The sub-state machine is not currently active");
                    }
                    break;
                case 0x81150000:
                    {
                        ErrorString.Append("An equivalent rule already exists");
                    }
                    break;
                case 0x807D0000:
                    {
                        ErrorString.Append("The server cannot process the request because it is too busy");
                    }
                    break;
                case 0x807E0000:
                    {
                        ErrorString.Append("The type of the message specified in the header invalid");
                    }
                    break;
                case 0x807F0000:
                    {
                        ErrorString.Append("The SecureChannelId and/or TokenId are not currently in use");
                    }
                    break;
                case 0x80800000:
                    {
                        ErrorString.Append("The size of the message specified in the header is too large");
                    }
                    break;
                case 0x80810000:
                    {
                        ErrorString.Append("There are not enough resources to process the request");
                    }
                    break;
                case 0x80820000:
                    {
                        ErrorString.Append("An internal error occurred");
                    }
                    break;
                case 0x80830000:
                    {
                        ErrorString.Append("The server does not recognize the QueryString specified");
                    }
                    break;
                case 0x80840000:
                    {
                        ErrorString.Append("The request could not be sent because of a network interruption");
                    }
                    break;
                case 0x80850000:
                    {
                        ErrorString.Append("Timeout occurred while processing the request");
                    }
                    break;
                case 0x80860000:
                    {
                        ErrorString.Append("The secure channel has been closed");
                    }
                    break;
                case 0x80870000:
                    {
                        ErrorString.Append("The token has expired or is not recognized");
                    }
                    break;
                case 0x80880000:
                    {
                        ErrorString.Append("The sequence number is not valid");
                    }
                    break;
                case 0x80BE0000:
                    {
                        ErrorString.Append("The applications do not have compatible protocol versions");
                    }
                    break;
                case 0x80890000:
                    {
                        ErrorString.Append("There is a problem with the configuration that affects the usefulness of the value");
                    }
                    break;
                case 0x808A0000:
                    {
                        ErrorString.Append("Can not connect to server.");
                    }
                    break;
                case 0x808B0000:
                    {
                        ErrorString.Append("There has been a failure in the device/data source that generates the value that has affected the value");
                    }
                    break;
                case 0x808C0000:
                    {
                        ErrorString.Append("There has been a failure in the sensor from which the value is derived by the device/data source");
                    }
                    break;
                case 0x808D0000:
                    {
                        ErrorString.Append("The source of the data is not operational");
                    }
                    break;
                case 0x808E0000:
                    {
                        ErrorString.Append("The deadband filter is not valid");
                    }
                    break;
                case 0x408F0000:
                    {
                        ErrorString.Append("Communication to the data source has failed. The variable value is the last value that had a good quality");
                    }
                    break;
                case 0x40900000:
                    {
                        ErrorString.Append("Whatever was updating this value has stopped doing so");
                    }
                    break;
                case 0x40910000:
                    {
                        ErrorString.Append("The value is an operational value that was manually overwritten");
                    }
                    break;
                case 0x40920000:
                    {
                        ErrorString.Append("The value is an initial value for a variable that normally receives its value from another variable");
                    }
                    break;
                case 0x40930000:
                    {
                        ErrorString.Append("The value is at one of the sensor limits");
                    }
                    break;
                case 0x40940000:
                    {
                        ErrorString.Append("The value is outside of the range of values defined for this parameter");
                    }
                    break;
                case 0x40950000:
                    {
                        ErrorString.Append("The value is derived from multiple sources and has less than the required number of Good sources");
                    }
                    break;
                case 0x00960000:
                    {
                        ErrorString.Append("The value has been overridden");
                    }
                    break;
                case 0x80970000:
                    {
                        ErrorString.Append("This Condition refresh failed, a Condition refresh operation is already in progress");
                    }
                    break;
                case 0x80980000:
                    {
                        ErrorString.Append("This condition has already been disabled");
                    }
                    break;
                case 0x80CC0000:
                    {
                        ErrorString.Append("This condition has already been enabled");
                    }
                    break;
                case 0x80990000:
                    {
                        ErrorString.Append("Property not available, this condition is disabled");
                    }
                    break;
                case 0x809A0000:
                    {
                        ErrorString.Append("The specified event id is not recognized");
                    }
                    break;
                case 0x80BB0000:
                    {
                        ErrorString.Append("The event cannot be acknowledged");
                    }
                    break;
                case 0x80CD0000:
                    {
                        ErrorString.Append("The dialog condition is not active");
                    }
                    break;
                case 0x80CE0000:
                    {
                        ErrorString.Append("The response is not valid for the dialog");
                    }
                    break;
                case 0x80CF0000:
                    {
                        ErrorString.Append("The condition branch has already been acknowledged");
                    }
                    break;
                case 0x80D00000:
                    {
                        ErrorString.Append("The condition branch has already been confirmed");
                    }
                    break;
                case 0x80D10000:
                    {
                        ErrorString.Append("The condition has already been shelved");
                    }
                    break;
                case 0x80D20000:
                    {
                        ErrorString.Append("The condition is not currently shelved");
                    }
                    break;
                case 0x80D30000:
                    {
                        ErrorString.Append("The shelving time not within an acceptable range");
                    }
                    break;
                case 0x809B0000:
                    {
                        ErrorString.Append("No data exists for the requested time range or event filter");
                    }
                    break;
                case 0x80D70000:
                    {
                        ErrorString.Append("No data found to provide upper or lower bound value");
                    }
                    break;
                case 0x80D80000:
                    {
                        ErrorString.Append("The server cannot retrieve a bound for the variable");
                    }
                    break;
                case 0x809D0000:
                    {
                        ErrorString.Append("Data is missing due to collection started/stopped/lost");
                    }
                    break;
                case 0x809E0000:
                    {
                        ErrorString.Append("Expected data is unavailable for the requested time range due to an un-mounted volume, an off-line archive or tape, or similar reason for temporary unavailability");
                    }
                    break;
                case 0x809F0000:
                    {
                        ErrorString.Append("The data or event was not successfully inserted because a matching entry exists");
                    }
                    break;
                case 0x80A00000:
                    {
                        ErrorString.Append("The data or event was not successfully updated because no matching entry exists");
                    }
                    break;
                case 0x80A10000:
                    {
                        ErrorString.Append("The client requested history using a timestamp format the server does not support (i.e. requested ServerTimestamp when server only supports SourceTimestamp)");
                    }
                    break;
                case 0x00A20000:
                    {
                        ErrorString.Append("The data or event was successfully inserted into the historical database");
                    }
                    break;
                case 0x00A30000:
                    {
                        ErrorString.Append("The data or event field was successfully replaced in the historical database");
                    }
                    break;
                case 0x40A40000:
                    {
                        ErrorString.Append("The value is derived from multiple values and has less than the required number of Good values");
                    }
                    break;
                case 0x00A50000:
                    {
                        ErrorString.Append("No data exists for the requested time range or event filter");
                    }
                    break;
                case 0x00A60000:
                    {
                        ErrorString.Append("The data or event field was successfully replaced in the historical database");
                    }
                    break;
                case 0x80D40000:
                    {
                        ErrorString.Append("The requested number of Aggregates does not match the requested number of NodeIds");
                    }
                    break;
                case 0x80D50000:
                    {
                        ErrorString.Append("The requested Aggregate is not support by the server");
                    }
                    break;
                case 0x80D60000:
                    {
                        ErrorString.Append("The aggregate value could not be derived due to invalid data inputs");
                    }
                    break;
                case 0x80DA0000:
                    {
                        ErrorString.Append("The aggregate configuration is not valid for specified node");
                    }
                    break;
                case 0x00D90000:
                    {
                        ErrorString.Append("The request pecifies fields which are not valid for the EventType or cannot be saved by the historian");
                    }
                    break;
                case 0x80E40000:
                    {
                        ErrorString.Append("The request was rejected by the server because it did not meet the criteria set by the server");
                    }
                    break;
                case 0x81130000:
                    {
                        ErrorString.Append("The request has not been processed by the server yet");
                    }
                    break;
                case 0x00DC0000:
                    {
                        ErrorString.Append("The value does not come from the real source and has been edited by the server");
                    }
                    break;
                case 0x00DD0000:
                    {
                        ErrorString.Append("There was an error in execution of these post-actions");
                    }
                    break;
                case 0x40DE0000:
                    {
                        ErrorString.Append("The related EngineeringUnit has been changed but the Variable Value is still provided based on the previous unit");
                    }
                    break;
                case 0x00E00000:
                    {
                        ErrorString.Append("A dependent value has been changed but the change has not been applied to the device");
                    }
                    break;
                case 0x80E10000:
                    {
                        ErrorString.Append("The related EngineeringUnit has been changed but this change has not been applied to the device. The Variable Value is still dependent on the previous unit but its status is currently Bad");
                    }
                    break;
                case 0x40E20000:
                    {
                        ErrorString.Append("A dependent value has been changed but the change has not been applied to the device. The quality of the dominant variable is uncertain");
                    }
                    break;
                case 0x80E30000:
                    {
                        ErrorString.Append("A dependent value has been changed but the change has not been applied to the device. The quality of the dominant variable is Bad");
                    }
                    break;
                case 0x00A70000:
                    {
                        ErrorString.Append("The communication layer has raised an event");
                    }
                    break;
                case 0x00A80000:
                    {
                        ErrorString.Append("The system is shutting down");
                    }
                    break;
                case 0x00A90000:
                    {
                        ErrorString.Append("The operation is not finished and needs to be called again");
                    }
                    break;
                case 0x00AA0000:
                    {
                        ErrorString.Append("A non-critical timeout occurred");
                    }
                    break;
                case 0x80AB0000:
                    {
                        ErrorString.Append("One or more arguments are invalid");
                    }
                    break;
                case 0x80AC0000:
                    {
                        ErrorString.Append("Could not establish a network connection to remote server");
                    }
                    break;
                case 0x80AD0000:
                    {
                        ErrorString.Append("The server has disconnected from the client");
                    }
                    break;
                case 0x80AE0000:
                    {
                        ErrorString.Append("The network connection has been closed");
                    }
                    break;
                case 0x80AF0000:
                    {
                        ErrorString.Append("The operation cannot be completed because the object is closed, uninitialized or in some other invalid state");
                    }
                    break;
                case 0x80B00000:
                    {
                        ErrorString.Append("Cannot move beyond end of the stream");
                    }
                    break;
                case 0x80B10000:
                    {
                        ErrorString.Append("No data is currently available for reading from a non-blocking stream");
                    }
                    break;
                case 0x80B20000:
                    {
                        ErrorString.Append("The asynchronous operation is waiting for a response");
                    }
                    break;
                case 0x80B30000:
                    {
                        ErrorString.Append("The asynchronous operation was abandoned by the caller");
                    }
                    break;
                case 0x80B40000:
                    {
                        ErrorString.Append("The stream did not return all data requested (possibly because it is a non-blocking stream)");
                    }
                    break;
                case 0x80B50000:
                    {
                        ErrorString.Append("Non blocking behaviour is required and the operation would block");
                    }
                    break;
                case 0x80B60000:
                    {
                        ErrorString.Append("A value had an invalid syntax");
                    }
                    break;
                case 0x80B70000:
                    {
                        ErrorString.Append("The operation could not be finished because all available connections are in use");
                    }
                    break;
            }
        }
        /// <summary>
        /// Opens the single session that every other call uses. It picks an endpoint at URL, wraps
        /// it with the stored configuration, creates the session with an optional user name
        /// identity, then sets the keep-alive interval and attaches Session_KeepAlive. On success
        /// ErrorString is empty and the result is true. On failure the result is false and
        /// ErrorString holds text built from status codes or from the exception message.
        /// </summary>
        public override bool Connect(String URL, bool Security, String UserName, String Password, out StringBuilder ErrorString)
        {
            // The notification delegate is created before connecting, because AddItem subscribes
            // it to every monitored item.
            m_MonitoredItem_Notification = new MonitoredItemNotificationEventHandler(MonitoredItem_Notification);
            try
            {
                OutDebug("[Endpoint] Connect start URL:" + URL + " Security:" + Security.ToString());
                // SelectEndpoint asks the server at URL for its endpoints and picks one, with
                // Security telling it whether a secured endpoint is wanted. It runs synchronously,
                // so its failures are not wrapped in an AggregateException and reach the
                // ServiceResultException or the general catch.
                EndpointDescription endpointDescription = CoreClientUtils.SelectEndpoint(URL, Security);
                // Transport settings for the endpoint are taken from the application
                // configuration.
                EndpointConfiguration endpointConfiguration = EndpointConfiguration.Create(Configuration);
                // The null first argument means the endpoint belongs to no endpoint collection.
                ConfiguredEndpoint endpoint = new ConfiguredEndpoint(null, endpointDescription, endpointConfiguration);
                UserIdentity UserIdentity = null;
                // Both name and password empty means an anonymous session. Otherwise a user name
                // token is sent, even when only one of them is filled in.
                if ((UserName.Length > 0) || (Password.Length > 0))
                {
                    UserIdentity = new UserIdentity(UserName, Password);
                }
                // The session timeout is 60 000 ms. Waiting on the task wraps failures in an
                // AggregateException, and its catch below turns each inner status into text.
                Task<Opc.Ua.Client.Session> t = Opc.Ua.Client.Session.Create(Configuration, endpoint, false, false, "CWOpcUaEndpointSessionName", 60 * 1000, UserIdentity, null);
                // Wait blocks the calling thread until the session exists or creation fails.
                // Session.Create is called with updateBeforeConnect and checkDomain both false and
                // with no preferred locales.
                t.Wait();
                // Result is read only after Wait has returned, which happens only when creation
                // succeeded; a failed task throws from Wait instead.
                UaSession = t.Result;
                // The keep-alive interval in ms, set through SetParameter, is applied after the
                // session exists. The reconnect handler uses the same value as its retry period.
                UaSession.KeepAliveInterval = (int)KeepAliveInterval;
                OutDebug("[Endpoint] KeepAliveInterval=" + KeepAliveInterval.ToString());
                OutDebug("[Endpoint] Connect ok");
                UaSession.KeepAlive += new KeepAliveEventHandler(Session_KeepAlive);
                ErrorString = new StringBuilder("");
                return true;
            }
            catch (AggregateException ae)
            {
                // Each inner exception adds one entry made of the status text followed by ": " and
                // the localized text or the message. For an inner BadTimeout exception with
                // message "no reply" and no localized text, the entry is "The operation timed out:
                // no reply".
                ErrorString = new StringBuilder("");
                foreach (Exception ie in ae.InnerExceptions)
                {
                    // Any other failure is told as an unexpected error with its message.
                    Opc.Ua.ServiceResultException se = ie as Opc.Ua.ServiceResultException ?? new Opc.Ua.ServiceResultException(ie, StatusCodes.BadUnexpectedError);
                    if (ErrorString.Length > 0)
                    {
                        ErrorString.Append(", ");
                    }
                    StatusCode2TextAppend(se.StatusCode, ref ErrorString, true);
                    String s = "";
                    if (se.LocalizedText != null)
                    {
                        s = se.LocalizedText.ToString();
                        if (s.Length > 0)
                        {
                            ErrorString.Append(": ");
                            ErrorString.Append(se.LocalizedText.ToString());
                        }
                    }
                    // The exception message is used only when the status has no localized text.
                    if ((s.Length == 0) && (se.Message.Length > 0))
                    {
                        ErrorString.Append(": ");
                        ErrorString.Append(se.Message);
                    }
                }
                return false;
            }
            catch
                (Opc.Ua.ServiceResultException se)
            {
                ErrorString = new StringBuilder("");
                StatusCode2TextAppend(se.StatusCode, ref ErrorString, true);
                String s = "";
                if (se.LocalizedText != null)
                {
                    s = se.LocalizedText.ToString();
                    if (s.Length > 0)
                    {
                        ErrorString.Append(": ");
                        ErrorString.Append(se.LocalizedText.ToString());
                    }
                }
                if ((s.Length == 0) && (se.Message.Length > 0))
                {
                    ErrorString.Append(": ");
                    ErrorString.Append(se.Message);
                }
                return false;
            }
            catch (Exception ex)
            {
                OutDebug("[Endpoint] Connect error:" + ex.ToString());
                // Any other exception gives its bare message with no status text.
                ErrorString = new StringBuilder(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Called by the library after each keep-alive exchange, with e.Status telling whether the
        /// server answered. Under KeepAliveLock it either counts a failure, starts a
        /// SessionReconnectHandler, or clears the count. Any exception is caught and only logged.
        /// </summary>
        private void Session_KeepAlive(Opc.Ua.Client.Session session, KeepAliveEventArgs e)
        {
            try
            {
                // Keep-alives from a session that has been replaced by a reconnect are ignored.
                if (session != UaSession)
                {
                    return;
                }
                // Keep-alives arrive on library threads, so the counter and ReconnectHandler are
                // only checked and changed under this lock.
                lock (KeepAliveLock)
                {
                    // A bad keep-alive while a reconnect is already running falls into the else
                    // branch and resets the counter. Only failures with no reconnect in progress
                    // are counted.
                    if (ServiceResult.IsBad(e.Status) && (ReconnectHandler == null))
                    {
                        OutDebug("[Endpoint] Session_KeepAlive ERROR: " + KeepAliveErrors.ToString());
                        // The counter goes 0, 1, 2, 3 on the first three consecutive bad
                        // keep-alives. The fourth bad one starts the reconnect. Any good
                        // keep-alive resets the count.
                        if (KeepAliveErrors > 2)
                        {
                            ReconnectHandler = new SessionReconnectHandler();
                            // BeginReconnect retries in the background, waiting KeepAliveInterval
                            // milliseconds between attempts, and calls Session_ReconnectComplete
                            // when done. With the default 30 000 ms interval, the reconnect starts
                            // on the fourth consecutive bad keep-alive, roughly 90 s after the
                            // first one.
                            ReconnectHandler.BeginReconnect(UaSession, (int)KeepAliveInterval, new EventHandler(Session_ReconnectComplete));
                        }
                        else
                        {
                            KeepAliveErrors++;
                        }
                    }
                    else
                    {
                        KeepAliveErrors = 0;
                    }
                }
            }
            catch
            {
                OutDebug("[Endpoint] Session_KeepAlive error");
            }
        }
        /// <summary>
        /// Callback from SessionReconnectHandler, run on a library thread once reconnection has
        /// finished.
        /// </summary>
        private void Session_ReconnectComplete(object sender, EventArgs e)
        {
            OutDebug("[Endpoint] Session_ReconnectComplete >>");
            // The handler and the session are changed under the keep-alive lock.
            lock (KeepAliveLock)
            {
                // A completion from a handler that is no longer current is ignored.
                if (sender != ReconnectHandler)
                {
                    return;
                }
                // Reset so that a failure after reconnecting starts a fresh count of four bad
                // keep-alives.
                KeepAliveErrors = 0;
                // The reconnect handler may hand back a different session object. It replaces
                // UaSession so later reads, writes and keep-alive checks use it.
                UaSession = ReconnectHandler.Session;
                // The handler is disposed only after its Session has been read, since the new
                // session comes from it.
                ReconnectHandler.Dispose();
                // Clearing the handler re-enables ReadS and WriteS, which refuse to run while it
                // is set.
                ReconnectHandler = null;
            }
            OutDebug("[Endpoint] Session_ReconnectComplete <<");
        }
        /// <summary>
        /// Deletes every group subscription, closes the session and clears UaSession, then ends the
        /// application unless KeepRunningOnDisconnect is set. Groups and Items are not cleared. Any
        /// exception stops the teardown where it occurred and is only logged, and the method
        /// returns true in every case.
        /// </summary>
        public override bool Disconnect()
        {
            OutDebug("[Endpoint] Disconnect start");
            try
            {
                // With no session there is nothing to delete, and control goes straight to the
                // exit check.
                if (UaSession != null)
                {
                    // Groups created with interval -1 have no subscription on the server and are
                    // skipped.
                    foreach (CGroup g in Groups)
                        if (g.GroupSubscription != null)
                        {
                            // Each subscription is deleted on the server before it is removed from
                            // the session, and the session is closed last.
                            g.GroupSubscription.Delete(true);
                            UaSession.RemoveSubscription(g.GroupSubscription);
                        }
                    UaSession.Close();
                    // Clearing the field makes ReadS and WriteS refuse to run until the next
                    // Connect.
                    UaSession = null;
                };
            }
            catch
            {
                OutDebug("[Endpoint] Disconnect error");
            };
            OutDebug("[Endpoint] Disconnect end");
            // Unless KeepRunningOnDisconnect is set, disconnecting ends the whole process,
            // including after ChannelError.
            if (!KeepRunningOnDisconnect)
            {
                // Application.Exit asks the Windows Forms message loops to close and then returns
                // here, so the log line below still runs and the method still returns true.
                Application.Exit();
                OutDebug("[Endpoint] Application.Exit();");
            }
            return true;
        }
        /// <summary>
        /// Called for a broken channel; all the work is done by Disconnect.
        /// </summary>
        public override void ChannelError()
        {
            OutDebug("[Endpoint] ERROR Disconnect start");
            Disconnect();
        }
        /// <summary>
        /// UpdateRate is passed to CGroup unchanged as the publishing interval in milliseconds. The
        /// first successful call returns handle 0, the next 1, and so on. A failed call adds no
        /// group, so it does not use up a handle.
        /// </summary>
        public override bool AddGroup(int UpdateRate, out int GroupHandle)
        {
            try
            {
                CGroup g = new CGroup(UaSession, UpdateRate);
                // The group handle is the index in Groups. Handles stay valid until
                // pCMD_ClearItems clears the list and numbering starts again at 0.
                GroupHandle = Groups.Count;
                Groups.Add(g);
                return true;
            }
            catch
            {
                // The subscription is created on the server inside the CGroup constructor, so a
                // missing session or a server refusal ends up here.
                GroupHandle = Int32.MaxValue;
                return false;
            }
        }
        /// <summary>
        /// Registers ChannelCount channels starting at ChannelNumber for the node named by
        /// NodeIdStr and, if the group has a subscription, queues one monitored item for them.
        /// Nothing reaches the server until UpdateGroup applies the changes. NodeIdStr is turned
        /// into a NodeId by its string constructor; if that throws, the method returns false.
        /// </summary>
        public override bool AddItem(int GroupHandle, int ChannelNumber, int ChannelCount, String NodeIdStr, int SamplingInterval)
        {
            try
            {
                // A negative handle passes this test and makes the indexer throw, which also ends
                // in the catch and returns false.
                if (GroupHandle < Groups.Count)
                {
                    CGroup g = (CGroup)Groups[GroupHandle];
                    NodeId n = new NodeId(NodeIdStr);
                    CItem c = null;
                    MonitoredItem NewMonitoredItem = null;
                    CItemInfo ItemInfo = new CItemInfo();
                    if (g.GroupSubscription != null)
                    {
                        // The new item starts from the subscription's DefaultItem template and is
                        // then pointed at the Value attribute of node n.
                        NewMonitoredItem = new MonitoredItem(g.GroupSubscription.DefaultItem);
                        NewMonitoredItem.StartNodeId = n;
                        NewMonitoredItem.AttributeId = Attributes.Value;
                        NewMonitoredItem.DisplayName = "Measurement";
                        // A sampling interval of 0 means sampling only; the server samples but
                        // sends no notifications.
                        if (SamplingInterval == 0)
                        {
                            NewMonitoredItem.MonitoringMode = MonitoringMode.Sampling;
                        }
                        else
                        {
                            NewMonitoredItem.MonitoringMode = MonitoringMode.Reporting;
                        }
                        // The sampling interval is in milliseconds; in OPC UA a value of -1 asks
                        // the server to sample at the publishing interval.
                        NewMonitoredItem.SamplingInterval = SamplingInterval;
                        // Only the newest value is queued, so intermediate changes between
                        // publishes are dropped.
                        NewMonitoredItem.QueueSize = 1;
                        NewMonitoredItem.DiscardOldest = true;
                        // All channels of an array share this single monitored item. Its handle is
                        // the first channel, which MonitoredItem_Notification counts from.
                        NewMonitoredItem.Handle = ChannelNumber;
                        NewMonitoredItem.Notification += m_MonitoredItem_Notification;
                        g.GroupSubscription.AddItem(NewMonitoredItem);
                    }
                    // A ChannelCount of 1 makes a scalar channel. Any other count, including 0 or
                    // a negative one, takes the array branch; for counts below 1 the loop there
                    // runs zero times, so no channel is registered, yet the method returns true
                    // and the monitored item stays queued.
                    if (ChannelCount == 1)
                    {
                        c = new CItem(ChannelNumber, n, NewMonitoredItem, ItemInfo);
                        // Items.Add throws on a channel number that is already used. The method
                        // then returns false, and any channels added before the duplicate stay
                        // registered.
                        Items.Add(ChannelNumber, c);
                        g.Items.Add(c);
                    }
                    else
                    {
                        CArrayInfo ArrayInfo = new CArrayInfo();
                        ArrayInfo.FirstChannel = ChannelNumber;
                        // The channel range is inclusive. A count of 5 starting at channel 10
                        // covers channels 10 to 14, with ArrayIndex 0 to 4.
                        ArrayInfo.LastChannel = ChannelNumber + ChannelCount - 1;
                        for (int i = 0; i < ChannelCount; i++)
                        {
                            // Every channel shares one NodeId, one CItemInfo and one CArrayInfo.
                            // Code elsewhere tells the channels of one array apart from other
                            // channels by comparing CArrayInfo references.
                            c = new CItem(ChannelNumber + i, n, NewMonitoredItem, ItemInfo);
                            c.arrayInfo = ArrayInfo;
                            c.ArrayIndex = i;
                            Items.Add(ChannelNumber + i, c);
                            g.Items.Add(c);
                        };
                    }
                    return true;
                }
                else
                {
                    OutDebug("[Endpoint] Add item - invalid group");
                    return false;
                };

            }
            catch
            {
                OutDebug("[Endpoint] Add item - error");
                return false;
            }
        }
        /// <summary>
        /// Opens the error text with a translated title on the first problem and separates later
        /// ones with a comma. In English, errors on channels 3 and 7 read "Can not create
        /// channel(s):3-unsuported id type, 7-is array".
        /// </summary>
        private void AddErrorTitleOrComma(ref StringBuilder ErrorString)
        {
            if (ErrorString.Length == 0)
                ErrorString.Append(Error("Can not create channel(s):", "Nelze vytvořit kanál:")); else
                ErrorString.Append(", ");
        }
        /// <summary>
        /// Applies the group's queued subscription changes, reads DataType and ValueRank for each
        /// node of the group to fill the shared CItemInfo and CArrayInfo, and finally reads the
        /// current value of extension object nodes. Problems with single channels are collected
        /// into ErrorString and make the result false, but do not stop work on the other channels.
        /// ReadS and WriteS depend on the types stored here.
        /// </summary>
        public override bool UpdateGroup(int GroupHandle, out StringBuilder ErrorString)
        {
            ErrorString = new StringBuilder("");
            try
            {
                OutDebug("[Endpoint] UpdateGroup:" + GroupHandle);
                // GroupHandle is tested only against Count; a negative handle throws and is
                // reported by the last catch.
                if (GroupHandle < Groups.Count)
                {
                    CGroup g = (CGroup)Groups[GroupHandle];
                    if (g.GroupSubscription != null)
                    {
                        // ApplyChanges creates on the server the monitored items queued by
                        // AddItem. Until this call no notifications arrive for them.
                        g.GroupSubscription.ApplyChanges();
                    }
                    ReadValueIdCollection ReadItems = new ReadValueIdCollection();
                    CItem i = null;
                    foreach (CItem CurrentItem in g.Items)
                    {
                        // Only the first item of each array run, or each scalar, is queried. All
                        // channels of one array share a node, so one DataType and ValueRank read
                        // serves them all.
                        if ((CurrentItem.arrayInfo == null) || (i == null) || (i.arrayInfo != CurrentItem.arrayInfo))
                        {
                            ReadValueId NewReadValueId = new ReadValueId();
                            NewReadValueId.NodeId = CurrentItem.sourceId;
                            NewReadValueId.AttributeId = Attributes.DataType;
                            // Two ReadValueIds are added per node, DataType and then ValueRank.
                            // The result loop below relies on this pairing and moves
                            // CurrentItemIdx by two for each node.
                            ReadItems.Add(NewReadValueId);
                            NewReadValueId = new ReadValueId();
                            NewReadValueId.NodeId = CurrentItem.sourceId;
                            NewReadValueId.AttributeId = Attributes.ValueRank;
                            ReadItems.Add(NewReadValueId);
                        }
                        i = CurrentItem;
                    }
                    DataValueCollection values = null;
                    DiagnosticInfoCollection diagnosticInfos = null;
                    // One round trip reads both attributes for every node of the group. maxAge 0
                    // asks the server for current values rather than cached ones; the timestamps
                    // requested are not used.
                    UaSession.Read(
                                    null,
                                    0,
                                    TimestampsToReturn.Both,
                                    ReadItems,
                                    out values,
                                    out diagnosticInfos);
                    // CurrentItemIdx walks values two steps per node: even positions hold DataType
                    // results and odd positions ValueRank results.
                    int CurrentItemIdx = 0;
                    i = null;
                    foreach (CItem CurrentItem in g.Items)
                    {
                        // ItemHasError is set only by failures of the DataType read and decides
                        // whether the ValueRank check runs. The "is array" and "is not array"
                        // errors below do not set it, but they still make the group's result false
                        // through ErrorString.
                        bool ItemHasError = false;
                        // This must use the same test as the request loop, or the value index
                        // drifts away from the items.
                        if ((CurrentItem.arrayInfo == null) || (i == null) || (i.arrayInfo != CurrentItem.arrayInfo))
                        {
                            if ((CurrentItemIdx >= values.Count) || (values[CurrentItemIdx] == null) || (values[CurrentItemIdx].Value == null))
                            {
                                AddErrorTitleOrComma(ref ErrorString);
                                ErrorString.Append(CurrentItem.ChannelNumber.ToString());
                                ItemHasError = true;
                                // values[CurrentItemIdx] is indexed even when the first test
                                // failed on CurrentItemIdx >= values.Count, so an index past the
                                // end throws and is reported through the generic catch.
                                if (values[CurrentItemIdx] != null)
                                {
                                    // A null DataValue entry gives only the channel number. A
                                    // present entry with a null value adds the status text with no
                                    // comma, as in "5-error reading type The attribute is not
                                    // supported for the specified Node".
                                    ErrorString.Append("-" + Error("error reading type ", "chyba při čtení typu "));
                                    StatusCode2TextAppend(values[CurrentItemIdx].StatusCode.Code, ref ErrorString, false);
                                }
                            }
                            else
                            {
                                // GetValue returns the NodeId.Null default when the value is not a
                                // NodeId, which leads to the error branch below.
                                NodeId id = values[CurrentItemIdx].GetValue<NodeId>(NodeId.Null);
                                if (!NodeId.IsNull(id))
                                {
                                    // GetBuiltInType follows the session's type tree from the
                                    // node's data type up to its built-in base type, so a subtype
                                    // of a built-in type resolves to that base.
                                    BuiltInType builtInType = Opc.Ua.DataTypes.GetBuiltInType(id, UaSession.TypeTree);
                                    // The built-in type is stored on CItemInfo. Every channel of
                                    // an array shares that object, so setting it on the first
                                    // channel sets it for the whole run.
                                    CurrentItem.itemInfo.builtInType = builtInType;
                                    // BuiltInType.Null is stored before it is reported, so later
                                    // writes to this channel convert to null.
                                    if (builtInType == BuiltInType.Null)
                                    {
                                        AddErrorTitleOrComma(ref ErrorString);
                                        ErrorString.Append(CurrentItem.ChannelNumber.ToString() + "-" + Error("unsuported id type", "nepodporovaný datový typ položky"));
                                        ItemHasError = true;
                                    }
                                }
                                else
                                {
                                    AddErrorTitleOrComma(ref ErrorString);
                                    ErrorString.Append(CurrentItem.ChannelNumber.ToString() + "-" + Error("error reading type", "chyba při čtení typu"));
                                    ItemHasError = true;
                                }

                            };
                            CurrentItemIdx++;
                            // ValueRank is checked only when the type was read without error.
                            if (!ItemHasError && (CurrentItemIdx < values.Count) && (values[CurrentItemIdx] != null))
                            {
                                // ValueRank uses OPC UA numbering: -3 scalar or one dimension, -2
                                // any, -1 scalar, 0 one or more dimensions, and 1 or more the
                                // exact number of dimensions.
                                Int32 ValueRank = Convert.ToInt32(values[CurrentItemIdx].Value);
                                if (CurrentItem.itemInfo.builtInType != BuiltInType.ExtensionObject)
                                    if ((CurrentItem.arrayInfo != null) || ((ValueRank != ValueRanks.Any) && (ValueRank != ValueRanks.Scalar) && (ValueRank != ValueRanks.ScalarOrOneDimension)))
                                    {
                                        // Array channels always reach this test, scalar channels
                                        // only when the rank rules out a scalar. A scalar channel
                                        // on a rank 1 node gets "is array", array channels on a
                                        // rank -1 node get "is not array", and array channels on a
                                        // rank -2 node store -2 and pass. Extension object nodes
                                        // skip the check; ReadS and WriteS map their channels onto
                                        // the bytes of the object's body instead.
                                        if ((CurrentItem.arrayInfo != null) && (ValueRank != ValueRanks.Scalar))
                                        {
                                            // Only the first channel of the run reaches this line,
                                            // but the shared CArrayInfo carries the rank to every
                                            // channel of the array.
                                            CurrentItem.arrayInfo.ValueRank = ValueRank;
                                        }
                                        else
                                        {
                                            // A rank mismatch is reported with the channel number
                                            // of the run's first item, followed by the kind of
                                            // mismatch.
                                            AddErrorTitleOrComma(ref ErrorString);
                                            ErrorString.Append(CurrentItem.ChannelNumber.ToString());
                                            if (CurrentItem.arrayInfo == null)
                                            {
                                                ErrorString.Append("-" + Error("is array", "je pole"));
                                            }
                                            else
                                            {
                                                ErrorString.Append("-" + Error("is not array", "není pole"));
                                            }

                                        }
                                    }
                            }
                            // This second increment skips the ValueRank slot even when it was not
                            // examined, so the DataType and ValueRank pairing stays intact.
                            CurrentItemIdx++;
                            // The message is capped at about 500 characters. The break also stops
                            // type checking, so the remaining items of the group keep their
                            // default built-in type.
                            if (ErrorString.Length > 500)
                            {
                                ErrorString.Append(" ...");
                                break;
                            }
                        };
                        i = CurrentItem;
                    }
                    // The request list is reused for the value reads of extension object nodes.
                    ReadItems.Clear();
                    foreach (CItem CurrentItem in g.Items)
                    {
                        // Extension object nodes are read once more to capture their current
                        // value. WriteS later patches this value and sends it.
                        if (CurrentItem.itemInfo.builtInType == BuiltInType.ExtensionObject)
                        {
                            // These reads carry no index range, so the whole extension object,
                            // including its byte body, comes back.
                            ReadValueId NewReadValueId = new ReadValueId();
                            NewReadValueId.NodeId = CurrentItem.sourceId;
                            NewReadValueId.AttributeId = Attributes.Value;
                            ReadItems.Add(NewReadValueId);
                        }
                    }
                    if (ReadItems.Count > 0)
                    {
                        values = null;
                        diagnosticInfos = null;
                        UaSession.Read(null,
                                        0,
                                        TimestampsToReturn.Both,
                                        ReadItems,
                                        out values,
                                        out diagnosticInfos);
                        CurrentItemIdx = 0;
                        // This walks every item, so each channel of an extension object array has
                        // a matching ReadValueId, one per channel. The index moves on for each of
                        // them; only a value that really is an ExtensionObject is kept.
                        foreach (CItem CurrentItem in g.Items)
                        {
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.ExtensionObject)
                            {
                                // A value that is not an ExtensionObject leaves
                                // ExtensionObjectValue unchanged; if it was never set, a later
                                // WriteS to that node ends in its catch and reports status 2 for
                                // every channel.
                                if (values[CurrentItemIdx].Value is ExtensionObject)
                                {
                                    CurrentItem.itemInfo.ExtensionObjectValue = values[CurrentItemIdx].Value as ExtensionObject;
                                }
                                CurrentItemIdx = CurrentItemIdx + 1;
                            }
                        }

                    }
                    // Success means no channel reported a problem. Groups with some bad channels
                    // still have their subscription changes applied.
                    if (ErrorString.Length == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Handles at or above Count produce this fixed English text instead of a
                    // channel list.
                    ErrorString = new StringBuilder("Can not create group, invalid group handle");
                    return false;
                }
            }
            catch (AggregateException ae)
            {
                ErrorString = new StringBuilder("");
                foreach (Opc.Ua.ServiceResultException se in ae.InnerExceptions)
                {
                    if (ErrorString.Length > 0)
                    {
                        ErrorString.Append(", ");
                    }
                    StatusCode2TextAppend(se.StatusCode, ref ErrorString, true);
                    if ((se.LocalizedText != null) && (se.LocalizedText.ToString().Length > 0))
                    {
                        ErrorString.Append(": ");
                        ErrorString.Append(se.LocalizedText.ToString());
                    }
                }
                return false;
            }
            catch
                (Opc.Ua.ServiceResultException se)
            {
                ErrorString = new StringBuilder("");
                StatusCode2TextAppend(se.StatusCode, ref ErrorString, true);
                if ((se.LocalizedText != null) && (se.LocalizedText.ToString().Length > 0))
                {
                    ErrorString.Append(": ");
                    ErrorString.Append(se.LocalizedText.ToString());
                }
                return false;
            }
            catch (Exception ex)
            {
                OutDebug("[Endpoint] Connect error:" + ex.ToString());
                // Other exceptions, such as a negative handle or a result list shorter than the
                // request, report only the exception message.
                ErrorString = new StringBuilder(ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Reads the given channels with one Read call and returns, for each position of
        /// ChannelNumber, a value in Value and a status code in Result. Consecutive channels of one
        /// array become one request, so there can be fewer requests than channels, and the second
        /// loop rebuilds the same runs to stay aligned with values. Any exception, such as an
        /// unregistered channel, makes the call return false, and Value and Result may then be
        /// partly filled.
        /// </summary>
        public override bool ReadS(int[] ChannelNumber, out object[] Value, out object[] Result)
        {
            OutDebug("[Endpoint] Read");
            Value = null;
            Result = null;
            try
            {
                // Reads are refused while disconnected or while a reconnect is in progress, and
                // Value and Result stay null.
                if ((UaSession == null) || !UaSession.Connected || (ReconnectHandler != null))
                {
                    OutDebug("[Endpoint] Read END - DISCONNECTED");
                    return false;
                }
                ReadValueIdCollection ReadItems = new ReadValueIdCollection();
                int IdxN;
                // Idx jumps to IdxN, the first position after the current run, so each position is
                // visited once. With channels [10, 11, 12, 20], where 10 to 14 is one array and 20
                // a scalar, two requests are built: one for positions 0 to 2 and one for position
                // 3.
                for (int Idx = 0; Idx < ChannelNumber.Length; Idx = IdxN)
                {
                    // Every channel number must be registered. An unknown one throws and the whole
                    // read returns false.
                    CItem CurrentItem = Items[ChannelNumber[Idx]];
                    IdxN = Idx + 1;
                    // Consecutive channel numbers of the same array are merged into one read. For
                    // an array on channels 10 to 14, a request for 11, 12, 13 becomes one
                    // ReadValueId with IndexRange "1:3". A gap or a change of array starts a new
                    // request.
                    while ((CurrentItem.arrayInfo != null)
                            &&
                            (IdxN < ChannelNumber.Length)
                            &&
                            ((ChannelNumber[IdxN - 1] + 1 == ChannelNumber[IdxN]) && (CurrentItem.arrayInfo == Items[ChannelNumber[IdxN]].arrayInfo))
                            ) IdxN++;
                    // For a one-channel run, LastItem is the same item as CurrentItem.
                    CItem LastItem = Items[ChannelNumber[IdxN - 1]];
                    ReadValueId NewReadValueId = new ReadValueId();
                    // Every channel of a run shares this NodeId, so the first item's node stands
                    // for all of them.
                    NewReadValueId.NodeId = CurrentItem.sourceId;
                    NewReadValueId.AttributeId = Attributes.Value;
                    // When read ranges are turned off, or the node holds an extension object, no
                    // IndexRange is set and the whole value is read. The result loop then picks
                    // out the elements.
                    if (ServerSupportReadArrayRanges)
                        if ((CurrentItem.arrayInfo != null) && (CurrentItem.itemInfo.builtInType != BuiltInType.ExtensionObject))
                        {
                            if (IdxN == Idx + 1)
                            {
                                // A one-channel run asks for a single index, such as "3" for
                                // channel 13 of an array whose first channel is 10.
                                NewReadValueId.IndexRange = CurrentItem.ArrayIndex.ToString();
                            }
                            else
                            {
                                // Index ranges use the OPC UA "first:last" form, and both ends are
                                // inclusive.
                                NewReadValueId.IndexRange = CurrentItem.ArrayIndex.ToString() + ":" + LastItem.ArrayIndex.ToString();
                            }
                        }
                    ReadItems.Add(NewReadValueId);
                }

                DataValueCollection values = null;
                DiagnosticInfoCollection diagnosticInfos = null;
                OutDebug("[Endpoint] UaSession.Read >>");
                // All runs go to the server in this one Read, and values comes back in the same
                // order as ReadItems.
                UaSession.Read(
                                null,
                                0,
                                TimestampsToReturn.Both,
                                ReadItems,
                                out values,
                                out diagnosticInfos);
                OutDebug("[Endpoint] UaSession.Read <<");
                // Both arrays have one slot per requested channel, so callers match results by
                // position.
                Value = new Object[ChannelNumber.Length];
                Result = new Object[ChannelNumber.Length];
                int Idx2 = 0;
                int Idx3 = 0;
                // Idx2 moves over channel positions and Idx3 over request results; each pass
                // handles one run and advances Idx3 by exactly one.
                while ((Idx2 < ChannelNumber.Length) && (Idx3 < values.Count))
                {
                    CItem CurrentItem = Items[ChannelNumber[Idx2]];
                    // Scalar items map one to one: one channel, one value, one status.
                    if ((CurrentItem.arrayInfo == null) && (CurrentItem.itemInfo.builtInType != BuiltInType.ExtensionObject))
                    {
                        Value[Idx2] = Object2TransportObject(values[Idx3].Value);
                        Result[Idx2] = values[Idx3].StatusCode.Code;
                        Idx2++;
                        Idx3++;
                    }
                    else
                    {
                        // A bad status, a null value or a non-array value still moves past the
                        // whole run. Every channel in the run gets the status code and no value,
                        // so later runs stay aligned with values.
                        if (StatusCode.IsNotBad(values[Idx3].StatusCode.Code))
                            if (values[Idx3].Value != null)
                            {
                                // A value that is neither an array nor an extension object, for an
                                // array run or an extension object channel, goes to the branch
                                // further down that returns only status codes.
                                if (values[Idx3].Value.GetType().IsArray || (values[Idx3].Value is ExtensionObject))
                                {
                                    Object ValueObject = values[Idx3].Value;
                                    int Count = 0;
                                    // One of these typed views is set for the value, and its
                                    // length becomes Count, the number of elements available to
                                    // the run.
                                    bool[] values1 = null;
                                    sbyte[] values2 = null;
                                    byte[] values3 = null;
                                    short[] values4 = null;
                                    ushort[] values5 = null;
                                    int[] values6 = null;
                                    uint[] values7 = null;
                                    long[] values8 = null;
                                    ulong[] values9 = null;
                                    float[] values10 = null;
                                    double[] values11 = null;
                                    string[] values12 = null;
                                    LocalizedText[] values13 = null;
                                    // A binary extension object is exposed as its raw body bytes,
                                    // one byte per channel. Any other encoding gives Count 0, and
                                    // every channel in the run gets a null value.
                                    if (ValueObject is ExtensionObject)
                                    {
                                        ExtensionObject o = ValueObject as ExtensionObject;
                                        if (o.Encoding == ExtensionObjectEncoding.Binary)
                                        {
                                            values3 = o.Body as byte[];
                                            Count = values3.Count();
                                        }
                                        else
                                        {
                                            values3 = null;
                                            Count = 0;
                                        }
                                    }
                                    if (ValueObject is bool[])
                                    {
                                        values1 = (bool[])ValueObject;
                                        Count = values1.Count();
                                    }
                                    if (ValueObject is sbyte[])
                                    {
                                        values2 = (sbyte[])ValueObject;
                                        Count = values2.Count();
                                    }
                                    // byte, ushort, uint and ulong arrays are matched by exact
                                    // type because the runtime also lets a byte[] pass an is
                                    // sbyte[] test, and likewise ushort[] for short[], uint[] for
                                    // int[] and ulong[] for long[]. A byte[] value therefore sets
                                    // both values2 and values3; the pick loop below assigns
                                    // values3 after values2, so the unsigned element is the one
                                    // returned.
                                    if (ValueObject.GetType() == typeof(byte[]))
                                    {
                                        values3 = (byte[])ValueObject;
                                        Count = values3.Count();
                                    }
                                    if (ValueObject is short[])
                                    {
                                        values4 = (short[])ValueObject;
                                        Count = values4.Count();
                                    }
                                    if (ValueObject.GetType() == typeof(ushort[]))
                                    {
                                        values5 = (ushort[])ValueObject;
                                        Count = values5.Count();
                                    }
                                    if (ValueObject is int[])
                                    {
                                        values6 = (int[])ValueObject;
                                        Count = values6.Count();
                                    }
                                    if (ValueObject.GetType() == typeof(uint[]))
                                    {
                                        values7 = (uint[])ValueObject;
                                        Count = values7.Count();
                                    }
                                    if (ValueObject is long[])
                                    {
                                        values8 = (long[])ValueObject;
                                        Count = values8.Count();
                                    }
                                    if (ValueObject.GetType() == typeof(ulong[]))
                                    {
                                        values9 = (ulong[])ValueObject;
                                        Count = values9.Count();
                                    }
                                    if (ValueObject is double[])
                                    {
                                        values11 = (double[])ValueObject;
                                        Count = values11.Count();
                                    }
                                    if (ValueObject is float[])
                                    {
                                        values10 = (float[])ValueObject;
                                        Count = values10.Count();
                                    }
                                    if (ValueObject is string[])
                                    {
                                        values12 = (string[])ValueObject;
                                        Count = values12.Count();
                                    }
                                    if (ValueObject is LocalizedText[])
                                    {
                                        values13 = (LocalizedText[])ValueObject;
                                        Count = values13.Count();
                                    }
                                    // Element types not tested above, such as NodeId,
                                    // QualifiedName or DateTime arrays, leave Count at 0, so every
                                    // channel of the run gets a null value and only the status
                                    // code.
                                    int IdxFirstArrayItem = 0;
                                    int j = 0;
                                    // Extension objects are never read with an index range (see
                                    // the request loop), so their byte body always holds the full
                                    // array and needs this offset too.
                                    if ((!ServerSupportReadArrayRanges) || (values[Idx3].Value is ExtensionObject))
                                    {
                                        // The server sent the whole array here, so the offset of
                                        // the first requested channel inside it comes from the
                                        // channel numbers. For an array whose FirstChannel is 10,
                                        // a run starting at channel 12 reads from element 2. When
                                        // ranges are supported the returned slice already starts
                                        // at the requested element, so the offset stays 0.
                                        // A scalar channel on an extension object takes its
                                        // first byte.
                                        if (CurrentItem.arrayInfo != null)
                                            IdxFirstArrayItem = ChannelNumber[Idx2] - CurrentItem.arrayInfo.FirstChannel;
                                    }
                                    // The run continues only while channel numbers climb by
                                    // exactly one and stay in the same array (a scalar's run is
                                    // its own channel), the same rule that built the request. Each request therefore matches exactly
                                    // one entry in values, and Idx3 moves on by one per run.
                                    while ((Idx2 + j < ChannelNumber.Length)
                                        && ((j == 0) || ((CurrentItem.arrayInfo != null) && (ChannelNumber[Idx2 + j - 1] == ChannelNumber[Idx2 + j] - 1)))
                                        && (CurrentItem.arrayInfo == Items[ChannelNumber[Idx2 + j]].arrayInfo))
                                    {
                                        // A returned array shorter than the run, such as a range
                                        // cut short or a non-binary extension object with Count 0,
                                        // gives null values for the missing channels. They still
                                        // get the status code of the read.
                                        if (j + IdxFirstArrayItem < Count)
                                        {
                                            // o starts as null and is set from the typed views in
                                            // this order, so when two views are set, the later one
                                            // decides the returned element.
                                            Object o = null;
                                            if (values1 != null)
                                                o = values1[j + IdxFirstArrayItem];
                                            if (values2 != null)
                                                o = values2[j + IdxFirstArrayItem];
                                            if (values3 != null)
                                                o = values3[j + IdxFirstArrayItem];
                                            if (values4 != null)
                                                o = values4[j + IdxFirstArrayItem];
                                            if (values5 != null)
                                                o = values5[j + IdxFirstArrayItem];
                                            if (values6 != null)
                                                o = values6[j + IdxFirstArrayItem];
                                            if (values7 != null)
                                                o = values7[j + IdxFirstArrayItem];
                                            if (values8 != null)
                                                o = values8[j + IdxFirstArrayItem];
                                            if (values9 != null)
                                                o = values9[j + IdxFirstArrayItem];
                                            if (values10 != null)
                                                o = values10[j + IdxFirstArrayItem];
                                            if (values11 != null)
                                                o = values11[j + IdxFirstArrayItem];
                                            if (values12 != null)
                                                o = values12[j + IdxFirstArrayItem];
                                            // Only LocalizedText elements are converted for
                                            // transport; other elements are returned as their
                                            // boxed CLR values.
                                            if (values13 != null)
                                                o = Object2TransportObject(values13[j + IdxFirstArrayItem]);
                                            Value[Idx2 + j] = o;
                                        }
                                        else
                                        {
                                            Value[Idx2 + j] = null;
                                        }
                                        Result[Idx2 + j] = values[Idx3].StatusCode.Code;

                                        j++;
                                    }
                                    // Idx2 jumps past the whole run, and Idx3 moves to the next
                                    // request result.
                                    Idx2 = Idx2 + j;
                                    Idx3 = Idx3 + 1;
                                }
                                else
                                {
                                    // The run gets status codes while its Value slots stay null.
                                    int j = 0;
                                    while ((Idx2 + j < ChannelNumber.Length)
                                        && ((j == 0) || ((CurrentItem.arrayInfo != null) && (ChannelNumber[Idx2 + j - 1] == ChannelNumber[Idx2 + j] - 1)))
                                        && (CurrentItem.arrayInfo == Items[ChannelNumber[Idx2 + j]].arrayInfo))
                                    {
                                        Result[Idx2 + j] = values[Idx3].StatusCode.Code;
                                        j++;
                                    }
                                    Idx2 = Idx2 + j;
                                    Idx3 = Idx3 + 1;

                                };

                            }
                            else
                            {
                                // A Good or Uncertain result with a null value: the run gets
                                // status codes and no values.
                                int j = 0;
                                while ((Idx2 + j < ChannelNumber.Length)
                                    && ((j == 0) || ((CurrentItem.arrayInfo != null) && (ChannelNumber[Idx2 + j - 1] == ChannelNumber[Idx2 + j] - 1)))
                                    && (CurrentItem.arrayInfo == Items[ChannelNumber[Idx2 + j]].arrayInfo))
                                {
                                    Result[Idx2 + j] = values[Idx3].StatusCode.Code;
                                    j++;
                                }
                                Idx2 = Idx2 + j;
                                Idx3 = Idx3 + 1;
                            }
                        else
                        {
                            // A Bad result: every channel of the run gets that status and a null
                            // value.
                            int j = 0;
                            while ((Idx2 + j < ChannelNumber.Length)
                                && ((j == 0) || ((CurrentItem.arrayInfo != null) && (ChannelNumber[Idx2 + j - 1] == ChannelNumber[Idx2 + j] - 1)))
                                && (CurrentItem.arrayInfo == Items[ChannelNumber[Idx2 + j]].arrayInfo))
                            {
                                Result[Idx2 + j] = values[Idx3].StatusCode.Code;
                                j++;
                            }
                            Idx2 = Idx2 + j;
                            Idx3 = Idx3 + 1;
                        }
                    }
                }
                OutDebug("[Endpoint] Read OK");
                return true;
            }
            catch
            {
                OutDebug("[Endpoint] Read ERROR");
                return false;
            }
        }
        /// <summary>
        /// These four fields hold one batched read: ReadS_Start sizes it, ReadS_AddRequest fills
        /// it, ReadS_Read runs it and ReadS_GetResult copies results out. They are shared by all
        /// callers, and a new ReadS_Start replaces the channel list, so one batch has to be
        /// finished before the next begins.
        /// </summary>
        private object[] ReadValue = null;
        private object[] ReadResult = null;
        /// <summary>
        /// Batch size given to ReadS_Start. UpdateGroup and ReadS declare local collections with
        /// the same name, which hide this field inside those methods.
        /// </summary>
        private int ReadItems = 0;
        private int[] ReadChannelNumber = null;
        /// <summary>
        /// This call sizes the shared buffer that ReadS_AddRequest fills and ReadS_Read sends in
        /// one call. It also discards the previous results.
        /// </summary>
        public override bool ReadS_Start(int Items)
        {
            // Inside this method Items is the int parameter, which hides the Items dictionary.
            ReadItems = Items;
            ReadChannelNumber = new int[Items];
            return true;
        }
        /// <summary>
        /// Copies the first Items entries of ChannelNumber into the batch starting at offset Idx;
        /// here too Items is the count parameter. Slots never filled keep 0 and are read as channel
        /// 0 by ReadS_Read.
        /// </summary>
        public override bool ReadS_AddRequest(int Idx, int Items, int[] ChannelNumber)
        {
            // Slices must be non-empty and fit inside the size given to ReadS_Start. With
            // ReadItems 10, Idx 8 and Items 4, the last index 11 is past 9, so the slice is
            // refused.
            if ((Items == 0) || (Idx + Items - 1) >= ReadItems)
            {
                return false;
            }
            for (int i = 0; i < Items; i++)
            {
                this.ReadChannelNumber[Idx + i] = ChannelNumber[i];
            }
            return true;
        }
        public override bool ReadS_Read()
        {
            // Both stored arrays are cleared first; after a failed ReadS they are null or partly
            // filled.
            ReadValue = null;
            ReadResult = null;
            return ReadS(ReadChannelNumber, out ReadValue, out ReadResult);
        }
        /// <summary>
        /// Results are copied out of the last ReadS_Read, using the same bounds rule as
        /// ReadS_AddRequest.
        /// </summary>
        public override bool ReadS_GetResult(int Idx, int Items, out object[] Value, out object[] Result)
        {
            if ((Items == 0) || (Idx + Items - 1) >= ReadItems)
            {
                Value = null;
                Result = null;
                return false;
            }
            // Value and Result are new arrays holding the slice from Idx to Idx + Items - 1 of the
            // stored batch output.
            Value = new object[Items];
            Result = new object[Items];
            for (int i = 0; i < Items; i++)
            {
                Value[i] = ReadValue[Idx + i];
                Result[i] = ReadResult[Idx + i];
            }

            return true;

        }
        /// <summary>
        /// This is the reverse of Object2TransportObject. "en:Hello" gives locale "en" and text
        /// "Hello". ":Hi" gives text "Hi" with no locale, and text with no colon is used as is.
        /// Only the first colon splits, so "en:a:b" keeps "a:b" as the text.
        /// </summary>
        LocalizedText CreateLocalizedText(String s)
        {
            int p = s.IndexOf(':');
            if (p == -1)
                return new LocalizedText(s);
            if (p == 0)
                return new LocalizedText(s.Substring(1));
            // The LocalizedText constructor takes the locale first and the text second, so the
            // part before the colon becomes the locale.
            return new LocalizedText(s.Substring(0, p), s.Substring(p + 1));
        }
        /// <summary>
        /// For integer built-in types this gives the range used to clamp values before conversion.
        /// Other types return false with both limits 0.
        /// </summary>
        private bool IsIntType(BuiltInType builtInType, out double min, out double max)
        {
            if (builtInType == BuiltInType.Byte)
            {
                min = byte.MinValue;
                max = byte.MaxValue;
                {
                    return true;
                }
            }
            if (builtInType == BuiltInType.SByte)
            {
                min = sbyte.MinValue;
                max = sbyte.MaxValue;
                {
                    return true;
                }
            }
            if (builtInType == BuiltInType.Int16)
            {
                min = Int16.MinValue;
                max = Int16.MaxValue;
                {
                    return true;
                }
            }
            if (builtInType == BuiltInType.Int32)
            {
                min = Int32.MinValue;
                max = Int32.MaxValue;
                {
                    return true;
                }
            }
            if (builtInType == BuiltInType.Int64)
            {
                min = Int64.MinValue;
                max = Int64.MaxValue;
                {
                    return true;
                }
            }
            if (builtInType == BuiltInType.UInt16)
            {
                min = UInt16.MinValue;
                max = UInt16.MaxValue;
                {
                    return true;
                }
            }
            if (builtInType == BuiltInType.UInt32)
            {
                min = UInt32.MinValue;
                max = UInt32.MaxValue;
                {
                    return true;
                }
            }
            if (builtInType == BuiltInType.UInt64)
            {
                min = UInt64.MinValue;
                max = UInt64.MaxValue;
                {
                    return true;
                }
            }
            // Non-integer types, Boolean, Float, Double and String among them, fall through here,
            // so ValueCw2OPC converts them without clamping.
            min = max = 0;
            return false;
        }

        /// <summary>
        /// Converts one host value to the CLR type of the node's built-in type, for scalar writes.
        /// Integer targets are clamped first, so 40000 written to an Int16 node becomes 32767 and
        /// -1 written to a UInt16 becomes 0. Convert rounds fractions to the nearest even integer,
        /// so 2.5 becomes 2 and 3.5 becomes 4. Text that Convert or the Parse methods cannot read
        /// throws, and WriteS then reports status 2 for every channel.
        /// </summary>
        private object ValueCw2OPC(object inV, BuiltInType type)
        {
            double min, max;
            // The clamp works on a double, so Int64 and UInt64 limits are only approximate. A null
            // value is not clamped.
            if ((inV != null) && IsIntType(type, out min, out max))
            {
                double v = Convert.ToDouble(inV);
                if (v > max) inV = max;
                if (v < min) inV = min;
            }
            if (type == Opc.Ua.BuiltInType.Boolean)
            {
                // Convert.ToBoolean treats any nonzero number as true and accepts the strings
                // "True" and "False" in any letter case.
                return Convert.ToBoolean(inV);
            }
            else if (type == Opc.Ua.BuiltInType.Byte)
            {
                return Convert.ToByte(inV);
            }
            else if (type == Opc.Ua.BuiltInType.SByte)
            {
                return Convert.ToSByte(inV);
            }
            else if (type == Opc.Ua.BuiltInType.Double)
            {
                return Convert.ToDouble(inV);
            }
            else if (type == Opc.Ua.BuiltInType.Float)
            {
                return Convert.ToSingle(inV);
            }
            else if (type == Opc.Ua.BuiltInType.Int16)
            {
                return Convert.ToInt16(inV);
            }
            else if (type == Opc.Ua.BuiltInType.Int32)
            {
                return Convert.ToInt32(inV);
            }
            else if (type == Opc.Ua.BuiltInType.Int64)
            {
                return Convert.ToInt64(inV);
            }
            else if (type == Opc.Ua.BuiltInType.String)
            {
                // Convert.ToString of a null object gives an empty string, so a null value is
                // written as "".
                return System.Convert.ToString(inV);
            }
            else if (type == Opc.Ua.BuiltInType.UInt16)
            {
                return Convert.ToUInt16(inV);
            }
            else if (type == Opc.Ua.BuiltInType.UInt32)
            {
                return Convert.ToUInt32(inV);
            }
            else if (type == Opc.Ua.BuiltInType.UInt64)
            {
                return Convert.ToUInt64(inV);
            }
            else if (type == Opc.Ua.BuiltInType.LocalizedText)
            {
                return CreateLocalizedText(System.Convert.ToString(inV));
            }
            else if (type == Opc.Ua.BuiltInType.ExpandedNodeId)
            {
                // ExpandedNodeId, NodeId and QualifiedName values are parsed from their string
                // form, which is the form Object2TransportObject sends when these types are read.
                return ExpandedNodeId.Parse(System.Convert.ToString(inV));
            }
            else if (type == Opc.Ua.BuiltInType.NodeId)
            {
                return NodeId.Parse(System.Convert.ToString(inV));
            }
            else if (type == Opc.Ua.BuiltInType.QualifiedName)
            {
                return QualifiedName.Parse(System.Convert.ToString(inV));
            }
            // Built-in types not handled above, such as DateTime or Guid, give null.
            return null;
        }
        /// <summary>
        /// A missing value becomes 0 so the numeric and boolean conversions below can handle it.
        /// </summary>
        private object NullToZero(object o)
        {
            if (o == null)
                return 0;
            else
                return o;
        }
        /// <summary>
        /// Writes the values in Value to the given channels with one Write call, then overwrites
        /// each Value slot with that channel's uint status code, so the array goes in as data and
        /// comes back as results. Channels are grouped into runs as in ReadS, with one WriteValue
        /// per run. The result is true when the Write call completes, even if single channels
        /// report a bad status, and false when no session is usable or an exception occurs.
        /// </summary>
        public override bool WriteS(int[] ChannelNumber, ref object[] Value)
        {
            int Idx = 0;
            OutDebug("[Endpoint] Write");
            // An empty request returns true without touching the session.
            if (Value.Count() == 0)
            {
                OutDebug("[Endpoint] Write END - nothing to do");
                return true;
            }
            WriteValueCollection ItemsToWrite = new WriteValueCollection();
            try
            {
                if ((UaSession == null) || !UaSession.Connected || (ReconnectHandler != null))
                {
                    for (Idx = 0; Idx < ChannelNumber.Length; Idx++)
                    {
                        Value[Idx] = null;
                        // Status code 2 is reported for every channel when there is no usable
                        // session or a reconnect is running. Value is reused as the output array
                        // of status codes.
                        Value[Idx] = 2u;
                    }
                    OutDebug("[Endpoint] Write END - DISCONNECTED");
                    return false;
                }
                int IdxN;
                // Every channel must have been registered by AddItem; an unknown one throws before
                // anything is sent.
                for (Idx = 0; Idx < ChannelNumber.Length; Idx = IdxN)
                {
                    // ChNum and LastChNum start as the run's first and last requested channels and
                    // may be widened to the whole array below.
                    int ChNum = ChannelNumber[Idx];
                    CItem CurrentItem = Items[ChNum];
                    IdxN = Idx + 1;
                    while ((CurrentItem.arrayInfo != null)
                            &&
                            (IdxN < ChannelNumber.Length)
                            &&
                            ((ChannelNumber[IdxN - 1] + 1 == ChannelNumber[IdxN]) && (CurrentItem.arrayInfo == Items[ChannelNumber[IdxN]].arrayInfo))
                            ) IdxN++;
                    int LastChNum;
                    CItem LastItem;
                    // LastItem marks the end of the run for IndexRange; for a one-channel run it
                    // is the item itself.
                    if (IdxN == Idx + 1)
                    {
                        LastChNum = ChNum;
                        LastItem = CurrentItem;
                    }
                    else
                    {
                        LastChNum = ChannelNumber[IdxN - 1];
                        LastItem = Items[LastChNum];
                    }
                    // The incoming values are cached on each item so a full-array write can be put
                    // together from the last known value of every channel, not only those in this
                    // request.
                    for (int i0 = Idx; i0 < IdxN; i0++)
                    {
                        Items[ChannelNumber[i0]].WriteValue = Value[i0];
                    }
                    // Without write-range support the whole array is written. The loops below then
                    // cover every channel from FirstChannel to LastChannel, and channels not
                    // written in this call use their cached WriteValue. A channel never written
                    // gives null, which NullToZero turns into 0.
                    if ((!ServerSupportWriteArrayRanges) && (CurrentItem.arrayInfo != null))
                    {
                        // For an array on channels 10 to 14 and a request for channel 12 alone,
                        // ChNum becomes 10 and LastChNum 14, so five elements are written: channel
                        // 12 with its new value and the others from their cached values, or 0
                        // where none exists.
                        ChNum = CurrentItem.arrayInfo.FirstChannel;
                        LastChNum = CurrentItem.arrayInfo.LastChannel;
                    }
                    // An extension object is always written whole, because its byte body is sent
                    // back as one value. A scalar channel on one writes the body's first byte.
                    if ((CurrentItem.itemInfo.builtInType == BuiltInType.ExtensionObject) && (CurrentItem.arrayInfo != null))
                    {
                        ChNum = CurrentItem.arrayInfo.FirstChannel;
                        LastChNum = CurrentItem.arrayInfo.LastChannel;
                    }
                    // One WriteValue is built per run and added to ItemsToWrite in run order,
                    // which the result loop relies on.
                    WriteValue NewValue = new WriteValue();
                    NewValue.NodeId = CurrentItem.sourceId;
                    NewValue.AttributeId = Attributes.Value;
                    // The written DataValue carries a Good status.
                    NewValue.Value.StatusCode = StatusCodes.Good;
                    // Timestamps set to MinValue are treated as not set, so the server applies its
                    // own.
                    NewValue.Value.ServerTimestamp = DateTime.MinValue; // ignore timestamps.
                    NewValue.Value.SourceTimestamp = DateTime.MinValue;
                    if ((CurrentItem.arrayInfo == null) && (CurrentItem.itemInfo.builtInType != BuiltInType.ExtensionObject))
                    {
                        // Scalars go through ValueCw2OPC, which clamps integers and converts to
                        // the node's built-in type. An unsupported type turns into a null value.
                        NewValue.Value.Value = ValueCw2OPC(Value[Idx], CurrentItem.itemInfo.builtInType);
                    }
                    else
                    {
                        // With ranges, the array sent holds only the run's elements, and
                        // IndexRange tells the server where they go. For channels 11 to 13 of an
                        // array starting at channel 10, that is "1:3" with three elements.
                        if (ServerSupportWriteArrayRanges && (CurrentItem.itemInfo.builtInType != BuiltInType.ExtensionObject))
                        {
                            if (IdxN == Idx + 1)
                            {
                                NewValue.IndexRange = CurrentItem.ArrayIndex.ToString();
                            }
                            else
                            {
                                NewValue.IndexRange = CurrentItem.ArrayIndex.ToString() + ":" + LastItem.ArrayIndex.ToString();
                            };
                        }
                        // Only integer built-in types are clamped here; Float, Double and Boolean
                        // arrays go through Convert unchanged.
                        double min, max;
                        if (IsIntType(CurrentItem.itemInfo.builtInType, out min, out max))
                        {
                            // Integer targets are clamped before conversion so an out-of-range
                            // value saturates instead of throwing. For a Byte array, 300 becomes
                            // 255 and -5 becomes 0. The clamped value replaces the cached
                            // WriteValue, so it is also used by later whole-array writes.
                            for (int i = ChNum; i <= LastChNum; i++)
                            {
                                // A cached null counts as 0 for the range test but is left as null
                                // unless it falls outside the range.
                                double d = Convert.ToDouble(NullToZero(Items[i].WriteValue));
                                if (d > max) Items[i].WriteValue = max;
                                if (d < min) Items[i].WriteValue = min;
                            }
                        }
                        if (CurrentItem.itemInfo.builtInType == BuiltInType.ExtensionObject)
                        {
                            // The byte body captured in UpdateGroup is patched in place, with
                            // element i - ChNum taken from channel i, and the same object is then
                            // written back. The cached body therefore always reflects the last
                            // write.
                            for (int i = ChNum; i <= LastChNum; i++)
                            {
                                (CurrentItem.itemInfo.ExtensionObjectValue.Body as byte[])[i - ChNum] = Convert.ToByte(NullToZero(Items[i].WriteValue));
                            }
                            // The body has to hold at least LastChannel - FirstChannel + 1 bytes;
                            // a shorter body, or an ExtensionObjectValue that was never set,
                            // throws in the loop above and the catch reports status 2.
                            NewValue.Value.Value = CurrentItem.itemInfo.ExtensionObjectValue;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.ExpandedNodeId)
                        {
                            // Null cached values stay null elements; any other value is parsed
                            // from its string form.
                            ExpandedNodeId[] values7 = new ExpandedNodeId[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                            {
                                Object o = Items[i].WriteValue;
                                if (o == null)
                                    values7[i - ChNum] = null;
                                else
                                    values7[i - ChNum] = ExpandedNodeId.Parse(Convert.ToString(o));
                            }
                            NewValue.Value.Value = values7;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.NodeId)
                        {
                            // Same handling as for ExpandedNodeId: null stays null, anything else
                            // is parsed.
                            NodeId[] values7 = new NodeId[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                            {
                                Object o = Items[i].WriteValue;
                                if (o == null)
                                    values7[i - ChNum] = null;
                                else
                                    values7[i - ChNum] = NodeId.Parse(Convert.ToString(o));
                            }
                            NewValue.Value.Value = values7;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.QualifiedName)
                        {
                            // Same handling as for ExpandedNodeId, using QualifiedName parsing.
                            QualifiedName[] values7 = new QualifiedName[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                            {
                                Object o = Items[i].WriteValue;
                                if (o == null)
                                    values7[i - ChNum] = null;
                                else
                                    values7[i - ChNum] = QualifiedName.Parse(Convert.ToString(o));
                            }
                            NewValue.Value.Value = values7;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.LocalizedText)
                        {
                            // A channel with no cached value gets an empty LocalizedText with no
                            // locale.
                            LocalizedText[] values7 = new LocalizedText[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                            {
                                Object o = Items[i].WriteValue;
                                if (o == null)
                                    values7[i - ChNum] = CreateLocalizedText("");
                                else
                                    values7[i - ChNum] = CreateLocalizedText(Convert.ToString(o));
                            }
                            NewValue.Value.Value = values7;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.Boolean)
                        {
                            // NullToZero turns a missing value into 0, which Convert.ToBoolean
                            // makes false.
                            bool[] values1 = new bool[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values1[i - ChNum] = Convert.ToBoolean(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values1;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.String)
                        {
                            // A missing value is written as an empty string rather than null.
                            string[] values12 = new string[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                            {
                                Object o = Items[i].WriteValue;
                                if (o == null)
                                    values12[i - ChNum] = "";
                                else
                                    values12[i - ChNum] = Convert.ToString(o);
                            }
                            NewValue.Value.Value = values12;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.Double)
                        {
                            // Missing values become 0.0.
                            double[] values11 = new double[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values11[i - ChNum] = Convert.ToDouble(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values11;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.Float)
                        {
                            float[] values10 = new float[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values10[i - ChNum] = Convert.ToSingle(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values10;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.Byte)
                        {
                            // After the clamp above, Convert.ToByte sees only values from 0 to
                            // 255, and fractions are rounded the way Convert rounds.
                            byte[] values3 = new byte[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values3[i - ChNum] = Convert.ToByte(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values3;
                        }
                        else
                            if (CurrentItem.itemInfo.builtInType == BuiltInType.SByte)
                        {
                            sbyte[] values2 = new sbyte[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values2[i - ChNum] = Convert.ToSByte(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values2;
                        }
                        else
                                if (CurrentItem.itemInfo.builtInType == BuiltInType.Int16)
                        {
                            short[] values4 = new short[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values4[i - ChNum] = Convert.ToInt16(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values4;
                        }
                        else
                                    if (CurrentItem.itemInfo.builtInType == BuiltInType.Int32)
                        {
                            int[] values6 = new int[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values6[i - ChNum] = Convert.ToInt32(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values6;
                        }
                        else
                                        if (CurrentItem.itemInfo.builtInType == BuiltInType.Int64)
                        {
                            long[] values8 = new long[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values8[i - ChNum] = Convert.ToInt64(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values8;
                        }
                        else
                                            if (CurrentItem.itemInfo.builtInType == BuiltInType.UInt16)
                        {
                            ushort[] values5 = new ushort[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values5[i - ChNum] = Convert.ToUInt16(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values5;
                        }
                        else
                                                if (CurrentItem.itemInfo.builtInType == BuiltInType.UInt32)
                        {
                            uint[] values7 = new uint[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values7[i - ChNum] = Convert.ToUInt32(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values7;
                        }
                        else
                                                    if (CurrentItem.itemInfo.builtInType == BuiltInType.UInt64)
                        {
                            ulong[] values9 = new ulong[LastChNum - ChNum + 1];
                            for (int i = ChNum; i <= LastChNum; i++)
                                values9[i - ChNum] = Convert.ToUInt64(NullToZero(Items[i].WriteValue));
                            NewValue.Value.Value = values9;
                        }

                    };
                    // An array run whose built-in type is not in the chain above, such as
                    // DateTime, is sent with a null value.
                    ItemsToWrite.Add(NewValue);
                }
                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;
                OutDebug("[Endpoint] Write >>");
                // All runs go to the server in one Write, and results holds one status per
                // WriteValue in the same order.
                UaSession.Write(null,
                    ItemsToWrite,
                    out results,
                    out diagnosticInfos
                    );
                OutDebug("[Endpoint] Write <<");
                // Idx walks channel positions again and j walks results; both restart at 0.
                Idx = 0;
                int j = 0;
                // One status code comes back per WriteValue, in request order. It is spread over
                // all channels of the same run, found with the same grouping rule that built the
                // request, so index j stays aligned.
                while (Idx < ChannelNumber.Length)
                {
                    CItem CurrentItem = Items[ChannelNumber[Idx]];
                    int IdxF2 = Idx;
                    // The do-while gives each run at least one channel. For channels [10, 11, 12,
                    // 20], with 10 to 12 in one array, results[0] goes to the first three
                    // positions and results[1] to the fourth.
                    do
                    {
                        Value[IdxF2] = null;
                        // The status is stored as a boxed uint, where 0 is Good.
                        Value[IdxF2] = results[j].Code;
                        IdxF2++;
                    }
                    while ((CurrentItem.arrayInfo != null)
                            &&
                            (IdxF2 < ChannelNumber.Length)
                            &&
                            ((ChannelNumber[IdxF2 - 1] + 1 == ChannelNumber[IdxF2]) && (CurrentItem.arrayInfo == Items[ChannelNumber[IdxF2]].arrayInfo))
                            );
                    Idx = IdxF2;
                    j++;
                }
                OutDebug("[Endpoint] Write OK");
                return true;
            }
            catch (Exception ex)
            {
                // On any failure every channel gets status code 2, including channels whose value
                // had already been sent.
                for (Idx = 0; Idx < ChannelNumber.Length; Idx++)
                {
                    Value[Idx] = null;
                    Value[Idx] = 2u;
                }
                OutDebug("[Endpoint] Write ERROR:" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Always returns true; a code missing from the table gives an empty ErrorText.
        /// </summary>
        public override bool QueryErrorCode(uint ErrorCode, out StringBuilder ErrorText)
        {
            ErrorText = new StringBuilder("");
            StatusCode2TextAppend(ErrorCode, ref ErrorText);
            return true;
        }
        /// <summary>
        /// Writes to the registered Trace listeners only when SetDebug has turned debugging on.
        /// </summary>
        private void OutDebug(String Message)
        {
            if (ParDebug)
            {
                Trace.WriteLine(Message);
            }
        }
        private bool ParDebug = false;
        /// <summary>
        /// Debug is a flag: any nonzero value turns on both the local Trace messages and the
        /// library's trace log, and 0 turns both off.
        /// </summary>
        public override void SetDebug(uint Debug)
        {
            ParDebug = (Debug != 0);
            // Library tracing is switched on together with local tracing. The log file goes to the
            // user's Personal folder, and true there asks for it to be deleted first.
            if (Debug != 0)
            {
                Utils.SetTraceOutput(Utils.TraceOutput.DebugAndFile);
                Utils.SetTraceLog(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cw_opcua.log"), true);
            }
            else Utils.SetTraceOutput(Utils.TraceOutput.Off); 
        }
        /// <summary>
        /// These are parameter ids understood by SetParameter; unknown ids are ignored.
        /// </summary>
        public const int pKeepAliveInterval = 1;
        /// <summary>
        /// Parameter ids for SetParameter. For the boolean settings, a Value of 0 means off and any
        /// other value on.
        /// </summary>
        public const int pServerSupportWriteArrayRanges = 100;
        public const int pServerSupportReadArrayRanges = 101;
        public const int pKeepAliveCall = 500;
        public const int pKeepRunningOnDisconnect = 600;
        public const int pCMD_ClearItems = 1000;
        /// <summary>
        /// When true, ReadS and WriteS send an IndexRange so that only the requested elements
        /// travel; when false, whole arrays are read or written and the elements are picked out or
        /// merged locally.
        /// </summary>
        public bool ServerSupportWriteArrayRanges = true;
        public bool ServerSupportReadArrayRanges = true;
        public bool KeepRunningOnDisconnect = false;
        /// <summary>
        /// Keep-alive interval in milliseconds, used both as the session keep-alive interval and as
        /// the reconnect retry period.
        /// </summary>
        public UInt32 KeepAliveInterval = 30*1000;
        /// <summary>
        /// Stores one setting by id. The settings take effect at different times: the array range
        /// flags on the next ReadS or WriteS, KeepRunningOnDisconnect on the next Disconnect, and
        /// the keep-alive interval on the next Connect.
        /// </summary>
        public override void SetParameter(uint Parameter, uint Value)
        {
            switch (Parameter)
            {
                case pServerSupportWriteArrayRanges:
                    {
                        ServerSupportWriteArrayRanges = (Value != 0);
                    }
                    break;
                case pServerSupportReadArrayRanges:
                    {
                        ServerSupportReadArrayRanges = (Value != 0);
                    }
                    break;
                // The new value takes effect on the next Connect, since it is only applied when a
                // session is created.
                case pKeepAliveInterval:
                    {
                        // No range check is made: any value, including 0, is stored and later used
                        // for both the session keep-alive and the reconnect period.
                        KeepAliveInterval = Value;
                    }
                    break;
                case pKeepAliveCall:
                    {
                        // pKeepAliveCall only writes a log line; nothing is sent to the server.
                        OutDebug("[Endpoint] KeepAliveCall");
                    }
                    break;
                case pKeepRunningOnDisconnect:
                    {
                        // Read by Disconnect, which also runs after ChannelError.
                        KeepRunningOnDisconnect = Value != 0;
                    }
                    break;
                // Only the local tables are cleared. Subscriptions already on the server stay
                // until Disconnect or session close.
                case pCMD_ClearItems:
                    {
                        // Monitored items of cleared channels still exist in their subscriptions;
                        // their notifications then fail the Items lookup in
                        // MonitoredItem_Notification and are only logged.
                        Items.Clear();
                        Groups.Clear();
                    }
                    break;
            }
        }
    }
}
