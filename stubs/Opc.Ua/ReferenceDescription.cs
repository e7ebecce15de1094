// Stand-in for the OPC UA client stack: one reference found by a browse; ToString gives the target's display name.
namespace Opc.Ua
{
    public class ReferenceDescription
    {
        internal ReferenceDescription()
        {
        }

        public ExpandedNodeId NodeId { get; internal set; }

        internal NodeId ReferenceTypeId { get; set; }

        internal bool IsForward { get; set; }

        internal QualifiedName BrowseName { get; set; }

        internal LocalizedText DisplayName { get; set; }

        internal NodeClass NodeClass { get; set; }

        internal ExpandedNodeId TypeDefinition { get; set; }

        public override string ToString()
        {
            if (DisplayName != null)
            {
                return DisplayName.ToString();
            }
            return BrowseName != null ? BrowseName.ToString() : string.Empty;
        }
    }
}
