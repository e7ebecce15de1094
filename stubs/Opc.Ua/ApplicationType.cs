// Stand-in for the OPC UA client stack: the kind of OPC UA application.
namespace Opc.Ua
{
    public enum ApplicationType
    {
        Server = 0,
        Client = 1
    }
}
