using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// One item line of a parameter file: a channel or a channel range bound to one OPC UA node.
    /// It is the tag of a channel node in the parameter tree and the object shown in the property
    /// grid for it. The sampling interval is editable only while SamplingEnabled is set (a channel
    /// of a monitored group); the property grid then gets it as a read-only property.
    /// </summary>
    public class ChannelDesc : PropertyGridObject
    {
        uint driverIndexFirst;
        uint driverIndexLast;
        string itemId;

        /// <summary>
        /// The channel's node in the parameter tree; null until its group has been expanded.
        /// </summary>
        public TreeNode treeNode;

        /// <summary>
        /// A channel range of count channels starting at first, e.g. first 5 and count 4 give
        /// 5..8. Input and output together make a bidirectional channel.
        /// </summary>
        public ChannelDesc(TControlWebValueType type, bool input, bool output, uint first, uint count, string _ItemId)
        {
            ChType = type;
            if (input && output)
                ChDir = TControlWebDirection.dirBidirect;
            else if (input)
                ChDir = TControlWebDirection.dirInput;
            else
                ChDir = TControlWebDirection.dirOutput;
            driverIndexFirst = first;
            driverIndexLast = first + count - 1;
            itemId = _ItemId;
        }

        public TControlWebValueType ChType { get; set; }

        public TControlWebDirection ChDir { get; set; }

        /// <summary>
        /// First channel number. It can not be set above DriverIndexLast.
        /// </summary>
        public uint DriverIndexFirst
        {
            get { return driverIndexFirst; }
            set
            {
                if (value > driverIndexLast)
                    throw new ArgumentOutOfRangeException("DriverIndexFirst", "The first channel can not be above the last channel " + driverIndexLast + ".");
                driverIndexFirst = value;
                UpdateTreeNodeTitle();
            }
        }

        /// <summary>
        /// Last channel number, equal to DriverIndexFirst for a single channel. It can not be set
        /// below DriverIndexFirst.
        /// </summary>
        public uint DriverIndexLast
        {
            get { return driverIndexLast; }
            set
            {
                if (value < driverIndexFirst)
                    throw new ArgumentOutOfRangeException("DriverIndexLast", "The last channel can not be below the first channel " + driverIndexFirst + ".");
                driverIndexLast = value;
                UpdateTreeNodeTitle();
            }
        }

        /// <summary>
        /// The node id text, e.g. "ns=2;s=Demo.Int32".
        /// </summary>
        public string ItemId
        {
            get { return itemId; }
            set
            {
                itemId = value;
                UpdateTreeNodeTitle();
            }
        }

        /// <summary>
        /// Sampling interval in milliseconds; used only in a monitored group.
        /// </summary>
        public int SamplingInterval { get; set; }

        /// <summary>
        /// Set when the channel belongs to a monitored group, so its sampling interval is editable.
        /// </summary>
        [Browsable(false)]
        public bool SamplingEnabled { get; private set; }

        public void UpdateSamplingIntervalEnable(bool enable)
        {
            SamplingEnabled = enable;
        }

        /// <summary>
        /// The tree shows the channel numbers and the item id, so a change of any of them retitles
        /// the channel's node.
        /// </summary>
        void UpdateTreeNodeTitle()
        {
            if (treeNode != null)
                treeNode.Text = Config.CreateChannelTreeNodeTitle(this);
        }

        protected override string ReadOnlyProperty
        {
            get { return SamplingEnabled ? null : "SamplingInterval"; }
        }
    }
}
