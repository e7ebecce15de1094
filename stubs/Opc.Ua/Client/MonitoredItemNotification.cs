// Stand-in for the OPC UA client stack: a data change notification holding the new DataValue.
namespace Opc.Ua.Client
{
    public class MonitoredItemNotification
    {
        internal MonitoredItemNotification(DataValue value)
        {
            Value = value;
        }

        public DataValue Value { get; private set; }
    }
}
