// Stand-in for the OPC UA client stack: the handler of a session's keep-alive event.
namespace Opc.Ua.Client
{
    public delegate void KeepAliveEventHandler(Session session, KeepAliveEventArgs e);
}
