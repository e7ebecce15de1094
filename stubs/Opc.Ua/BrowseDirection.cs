// Stand-in for the OPC UA client stack: the direction of the references a browse follows.
namespace Opc.Ua
{
    public enum BrowseDirection
    {
        Forward = 0,
        Inverse = 1,
        Both = 2
    }
}
