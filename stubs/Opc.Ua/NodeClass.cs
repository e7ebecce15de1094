// Stand-in for the OPC UA client stack: the node classes (OPC UA mask bits).
namespace Opc.Ua
{
    public enum NodeClass
    {
        Unspecified = 0,
        Object = 1,
        Variable = 2
    }
}
