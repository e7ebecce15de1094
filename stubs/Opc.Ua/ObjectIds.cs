// Stand-in for the OPC UA client stack: the namespace-0 object ids (the internal ones serve the stand-in server).
namespace Opc.Ua
{
    public static class ObjectIds
    {
        public static readonly NodeId ObjectsFolder = new NodeId(85u, 0);
        internal static readonly NodeId RootFolder = new NodeId(84u, 0);
        internal static readonly NodeId FolderType = new NodeId(61u, 0);
        internal static readonly NodeId BaseObjectType = new NodeId(58u, 0);
        internal static readonly NodeId BaseDataVariableType = new NodeId(63u, 0);
    }
}
