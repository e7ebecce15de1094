// Stand-in for the OPC UA client stack: one monitored node attribute; raises Notification for its first sample and
// whenever the sampled value or status changes.
using System;
using System.Linq;

namespace Opc.Ua.Client
{
    public class MonitoredItem
    {
        public MonitoredItem(MonitoredItem template)
        {
            AttributeId = Attributes.Value;
            MonitoringMode = MonitoringMode.Reporting;
            SamplingInterval = -1;
            QueueSize = 1;
            DiscardOldest = true;
            if (template != null)
            {
                StartNodeId = template.StartNodeId;
                AttributeId = template.AttributeId;
                DisplayName = template.DisplayName;
                MonitoringMode = template.MonitoringMode;
                SamplingInterval = template.SamplingInterval;
                QueueSize = template.QueueSize;
                DiscardOldest = template.DiscardOldest;
            }
        }

        public event MonitoredItemNotificationEventHandler Notification;

        public NodeId StartNodeId { get; set; }

        public uint AttributeId { get; set; }

        public string DisplayName { get; set; }

        public MonitoringMode MonitoringMode { get; set; }

        public int SamplingInterval { get; set; }

        public uint QueueSize { get; set; }

        public bool DiscardOldest { get; set; }

        public object Handle { get; set; }

        internal bool Created { get; set; }

        internal byte[] LastSample { get; set; }

        internal void Sample(DataValue value)
        {
            byte[] sample = Codec.Encode(value.Value, value.StatusCode);
            if (LastSample != null && LastSample.SequenceEqual(sample))
            {
                return;
            }
            LastSample = sample;
            MonitoredItemNotificationEventHandler handler = Notification;
            if (handler != null)
            {
                try
                {
                    handler(this, new MonitoredItemNotificationEventArgs(new MonitoredItemNotification(value)));
                }
                catch (Exception e)
                {
                    Utils.Trace("Notification handler failed: " + e.Message);
                }
            }
        }
    }
}
