// Stand-in for the OPC UA client stack: what to browse from one node.
namespace Opc.Ua
{
    public class BrowseDescription
    {
        public NodeId NodeId { get; set; }

        public BrowseDirection BrowseDirection { get; set; }

        public NodeId ReferenceTypeId { get; set; }

        public bool IncludeSubtypes { get; set; }

        public uint NodeClassMask { get; set; }

        public uint ResultMask { get; set; }
    }
}
