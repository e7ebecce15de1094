// Stand-in for the OPC UA client stack: a structured value carried as an encoded body (here a binary byte[]).
namespace Opc.Ua
{
    public class ExtensionObject
    {
        internal ExtensionObject(ExpandedNodeId typeId, ExtensionObjectEncoding encoding, object body)
        {
            TypeId = typeId;
            Encoding = encoding;
            Body = body;
        }

        internal ExpandedNodeId TypeId { get; private set; }

        public ExtensionObjectEncoding Encoding { get; private set; }

        public object Body { get; private set; }
    }
}
