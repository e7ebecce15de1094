// Stand-in for the OPC UA client stack: the header of a service response (nothing in it is used).
namespace Opc.Ua
{
    public class ResponseHeader
    {
    }
}
