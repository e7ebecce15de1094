using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// One [items] or [monitored_items] section of a parameter file: a group of channels, read by
    /// polling or, when Monitored, by a subscription with its publishing interval. It is the tag of
    /// a group node in the parameter tree and the object shown in the property grid for it. The
    /// publishing interval is editable only for a monitored group; the property grid otherwise gets
    /// it as a read-only property.
    /// </summary>
    public class ChannelsGroup : PropertyGridObject
    {
        bool monitored;
        bool publishingEnabled;

        /// <summary>
        /// The group's node in the parameter tree.
        /// </summary>
        public TreeNode treeElem;

        /// <summary>
        /// The group's channels in file order.
        /// </summary>
        public List<ChannelDesc> Channels = new List<ChannelDesc>();

        /// <summary>
        /// Switching it retitles the group's node, turns its channels' sampling interval on or off
        /// and makes the publishing interval editable or read-only.
        /// </summary>
        public bool Monitored
        {
            get { return monitored; }
            set
            {
                monitored = value;
                if (treeElem != null)
                    treeElem.Text = Config.GenGroupTreeTitleName(monitored);
                foreach (ChannelDesc ch in Channels)
                    ch.UpdateSamplingIntervalEnable(monitored);
                UpdatePublishingInterval();

                // Mono's PropertyGrid does not honour RefreshPropertiesAttribute, so the grid
                // showing this group is refreshed here to pick up the read-only change.
                if (treeElem != null && treeElem.TreeView != null && treeElem.TreeView.FindForm() != null)
                {
                    foreach (Control c in treeElem.TreeView.FindForm().Controls.Find("propertyPar", true))
                    {
                        if (c is PropertyGrid && (c as PropertyGrid).SelectedObject == this)
                            c.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Publishing interval in milliseconds; used only when Monitored.
        /// </summary>
        public int GroupPublishingInterval { get; set; }

        /// <summary>
        /// Makes the publishing interval editable only for a monitored group.
        /// </summary>
        public void UpdatePublishingInterval()
        {
            publishingEnabled = monitored;
        }

        protected override string ReadOnlyProperty
        {
            get { return publishingEnabled ? null : "GroupPublishingInterval"; }
        }
    }
}
