// Stand-in for the OPC UA client stack: the namespace-0 reference type ids (the internal ones serve the stand-in server).
namespace Opc.Ua
{
    public static class ReferenceTypeIds
    {
        public static readonly NodeId Organizes = new NodeId(35u, 0);
        public static readonly NodeId Aggregates = new NodeId(44u, 0);
        internal static readonly NodeId HierarchicalReferences = new NodeId(33u, 0);
        internal static readonly NodeId HasChild = new NodeId(34u, 0);
        internal static readonly NodeId HasTypeDefinition = new NodeId(40u, 0);
        internal static readonly NodeId HasProperty = new NodeId(46u, 0);
        internal static readonly NodeId HasComponent = new NodeId(47u, 0);
    }
}
