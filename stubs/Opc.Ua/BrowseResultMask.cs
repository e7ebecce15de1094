// Stand-in for the OPC UA client stack: the reference fields a browse returns.
namespace Opc.Ua
{
    public enum BrowseResultMask
    {
        All = 63
    }
}
