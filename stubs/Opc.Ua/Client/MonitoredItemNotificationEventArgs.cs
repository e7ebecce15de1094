// Stand-in for the OPC UA client stack: carries one notification of a monitored item.
using System;

namespace Opc.Ua.Client
{
    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        internal MonitoredItemNotificationEventArgs(object notificationValue)
        {
            NotificationValue = notificationValue;
        }

        public object NotificationValue { get; private set; }
    }
}
