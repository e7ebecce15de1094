// Stand-in for the OPC UA client stack: the monitoring mode of a monitored item.
namespace Opc.Ua
{
    public enum MonitoringMode
    {
        Disabled = 0,
        Sampling = 1,
        Reporting = 2
    }
}
