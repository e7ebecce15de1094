// Stand-in for the OPC UA client stack: which timestamps a read returns.
namespace Opc.Ua
{
    public enum TimestampsToReturn
    {
        Both = 2,
        Neither = 3
    }
}
