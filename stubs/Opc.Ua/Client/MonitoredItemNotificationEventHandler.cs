// Stand-in for the OPC UA client stack: the handler of a monitored item's notification event.
namespace Opc.Ua.Client
{
    public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);
}
