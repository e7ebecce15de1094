// Stand-in for the OPC UA client stack: one attribute of one node to read.
namespace Opc.Ua
{
    public class ReadValueId
    {
        public NodeId NodeId { get; set; }

        public uint AttributeId { get; set; }

        public string IndexRange { get; set; }
    }
}
