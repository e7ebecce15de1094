// Stand-in for a device's OPC UA server: one node of the address space with its attributes and references.
using System;
using System.Collections.Generic;
using Opc.Ua;

namespace OpcUaServer
{
    internal class UaNode
    {
        internal UaNode(NodeId nodeId, NodeClass nodeClass, string name, NodeId typeDefinition)
        {
            NodeId = nodeId;
            NodeClass = nodeClass;
            BrowseName = QualifiedName.Parse((nodeId.NamespaceIndex == 0 ? string.Empty : nodeId.NamespaceIndex + ":") + name);
            DisplayName = new LocalizedText("en", name);
            TypeDefinition = typeDefinition;
            References = new List<ReferenceDescription>();
            ValueRank = ValueRanks.Scalar;
            Timestamp = DateTime.UtcNow;
        }

        internal NodeId NodeId { get; private set; }

        internal NodeClass NodeClass { get; private set; }

        internal QualifiedName BrowseName { get; private set; }

        internal LocalizedText DisplayName { get; private set; }

        internal NodeId TypeDefinition { get; private set; }

        internal List<ReferenceDescription> References { get; private set; }

        internal NodeId DataType { get; set; }

        internal int ValueRank { get; set; }

        internal byte AccessLevel { get; set; }

        internal object Value { get; set; }

        internal DateTime Timestamp { get; set; }
    }
}
