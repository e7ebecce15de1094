// Stand-in for the OPC UA client stack: the services of the stand-in wire protocol (first byte of a request frame).
namespace Opc.Ua
{
    internal enum ServiceId : byte
    {
        GetEndpoints = 1,
        CreateSession = 2,
        CloseSession = 3,
        KeepAlive = 4,
        Read = 5,
        Write = 6,
        Browse = 7,
        BrowseNext = 8
    }
}
