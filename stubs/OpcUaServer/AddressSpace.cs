// Stand-in for a device's OPC UA server: the address space, built in code, and its Read, Write and Browse.
//
// Nodes (namespace 2 unless noted; RW = read/write, RO = read-only; scalars have ValueRank -1, arrays 1):
//   i=84 Root (ns 0, folder)  --Organizes-->  i=85 Objects (ns 0, folder)
//   Objects --Organizes--> ns=2;s=Demo (object), ns=2;s=Many (folder)
//   Demo --HasComponent--> (variables)
//     ns=2;s=Demo.Boolean         Boolean        RW      ns=2;s=Demo.Float           Float          RW
//     ns=2;s=Demo.SByte           SByte          RW      ns=2;s=Demo.Double          Double         RW
//     ns=2;s=Demo.Byte            Byte           RW      ns=2;s=Demo.String          String         RW
//     ns=2;s=Demo.Int16           Int16          RW      ns=2;s=Demo.LocalizedText   LocalizedText  RW
//     ns=2;s=Demo.UInt16          UInt16         RW      ns=2;s=Demo.NodeId          NodeId         RW
//     ns=2;s=Demo.Int32           Int32          RW      ns=2;s=Demo.QualifiedName   QualifiedName  RW
//     ns=2;s=Demo.UInt32          UInt32         RW      ns=2;s=Demo.ExpandedNodeId  ExpandedNodeId RW
//     ns=2;s=Demo.Int64           Int64          RW      ns=2;s=Demo.UInt64          UInt64         RW
//     ns=2;s=Demo.Int32Array      Int32[5]       RW      ns=2;s=Demo.DoubleArray     Double[4]      RW
//     ns=2;s=Demo.BooleanArray    Boolean[3]     RW      ns=2;s=Demo.StringArray     String[3]      RW
//     ns=2;s=Demo.Extension       ExtensionObject (DataType Structure i=22), binary body of 6 bytes, RW
//     ns=2;s=Demo.ReadOnly        Int32 (42)     RO
//     ns=2;s=Demo.Counter         UInt32         RO, goes up by one every second
//   Many --Organizes--> ns=2;s=Many.Var001 .. ns=2;s=Many.Var120   Int32 (value = number)  RW
using System;
using System.Collections.Generic;
using System.Globalization;
using Opc.Ua;

namespace OpcUaServer
{
    internal class AddressSpace
    {
        private readonly object m_lock = new object();
        private readonly Dictionary<NodeId, UaNode> m_nodes = new Dictionary<NodeId, UaNode>();
        private readonly Dictionary<NodeId, NodeId> m_referenceSupertypes = new Dictionary<NodeId, NodeId>();
        private readonly UaNode m_counter;

        internal AddressSpace()
        {
            // The chain ends at HierarchicalReferences, so a browse for References (i=31) with
            // subtypes matches nothing here, though in OPC UA every reference type derives from
            // References.
            m_referenceSupertypes[ReferenceTypeIds.HasComponent] = ReferenceTypeIds.Aggregates;
            m_referenceSupertypes[ReferenceTypeIds.HasProperty] = ReferenceTypeIds.Aggregates;
            m_referenceSupertypes[ReferenceTypeIds.Aggregates] = ReferenceTypeIds.HasChild;
            m_referenceSupertypes[ReferenceTypeIds.HasChild] = ReferenceTypeIds.HierarchicalReferences;
            m_referenceSupertypes[ReferenceTypeIds.Organizes] = ReferenceTypeIds.HierarchicalReferences;

            // Root organizes only Objects here, while an OPC UA server also lists the Types and
            // Views folders under it.
            UaNode root = Add(null, null, new UaNode(ObjectIds.RootFolder, NodeClass.Object, "Root", ObjectIds.FolderType));
            UaNode objects = Add(root, ReferenceTypeIds.Organizes, new UaNode(ObjectIds.ObjectsFolder, NodeClass.Object, "Objects", ObjectIds.FolderType));
            UaNode demo = Add(objects, ReferenceTypeIds.Organizes, new UaNode(new NodeId("Demo", 2), NodeClass.Object, "Demo", ObjectIds.BaseObjectType));
            UaNode many = Add(objects, ReferenceTypeIds.Organizes, new UaNode(new NodeId("Many", 2), NodeClass.Object, "Many", ObjectIds.FolderType));

            object[] scalars =
            {
                true, (sbyte)-5, (byte)200, (short)-1234, (ushort)54321, -123456, 3000000000u, -9000000000L,
                18000000000000000000UL, 3.25f, 2.718281828, "Hello", new LocalizedText("en", "Hello world"),
                new NodeId("ns=2;s=Demo.Int32"), QualifiedName.Parse("2:Demo"), ExpandedNodeId.Parse("ns=2;i=5")
            };
            foreach (object value in scalars)
            {
                AddVariable(demo, "Demo." + Codec.GetBuiltInType(value.GetType()), value, true);
            }
            AddVariable(demo, "Demo.Int32Array", new[] { 1, 2, 3, 4, 5 }, true);
            AddVariable(demo, "Demo.DoubleArray", new[] { 0.5, 1.5, 2.5, 3.5 }, true);
            AddVariable(demo, "Demo.BooleanArray", new[] { true, false, true }, true);
            AddVariable(demo, "Demo.StringArray", new[] { "one", "two", "three" }, true);
            AddVariable(demo, "Demo.Extension", new ExtensionObject(ExpandedNodeId.Parse("ns=2;i=5001"), ExtensionObjectEncoding.Binary, new byte[] { 1, 2, 3, 4, 5, 6 }), true);
            AddVariable(demo, "Demo.ReadOnly", 42, false);
            m_counter = AddVariable(demo, "Demo.Counter", 0u, false);
            for (int i = 1; i <= 120; i++)
            {
                AddVariable(many, "Many.Var" + i.ToString("000", CultureInfo.InvariantCulture), i, true);
            }
        }

        /// <summary>
        /// Called every second: the counter goes up by one.
        /// </summary>
        internal void Tick()
        {
            lock (m_lock)
            {
                m_counter.Value = (uint)m_counter.Value + 1;
                m_counter.Timestamp = DateTime.UtcNow;
            }
        }

        internal DataValue Read(NodeId nodeId, uint attributeId, string indexRange, int timestampsToReturn)
        {
            DataValue result = new DataValue();
            lock (m_lock)
            {
                UaNode node;
                if (nodeId == null || !m_nodes.TryGetValue(nodeId, out node))
                {
                    result.StatusCode = StatusCodes.BadNodeIdUnknown;
                    return result;
                }
                bool variable = node.NodeClass == NodeClass.Variable;
                // Only these attributes are served; NodeId, Description and the rest give
                // BadAttributeIdInvalid here, though every OPC UA node has a NodeId attribute.
                switch (attributeId)
                {
                    case Attributes.NodeClass: result.Value = (int)node.NodeClass; break;
                    case Attributes.BrowseName: result.Value = node.BrowseName; break;
                    case Attributes.DisplayName: result.Value = node.DisplayName; break;
                    case Attributes.DataType: result.Value = variable ? node.DataType : null; break;
                    case Attributes.ValueRank: result.Value = variable ? (object)node.ValueRank : null; break;
                    case Attributes.AccessLevel:
                    case Attributes.UserAccessLevel: result.Value = variable ? (object)node.AccessLevel : null; break;
                    case Attributes.Value: result.Value = variable ? node.Value : null; break;
                }
                if (result.Value == null)
                {
                    result.StatusCode = StatusCodes.BadAttributeIdInvalid;
                    return result;
                }
                if (!string.IsNullOrEmpty(indexRange))
                {
                    object part = null;
                    result.StatusCode = attributeId == Attributes.Value ? IndexRange.Read(result.Value, indexRange, out part) : StatusCodes.BadIndexRangeNoData;
                    result.Value = part;
                }
                // TimestampsToReturn: Source = 0, Server = 1, Both = 2, Neither = 3.
                if (attributeId == Attributes.Value && (timestampsToReturn == 0 || timestampsToReturn == 2))
                {
                    result.SourceTimestamp = node.Timestamp;
                }
                if (timestampsToReturn == 1 || timestampsToReturn == 2)
                {
                    result.ServerTimestamp = DateTime.UtcNow;
                }
                return result;
            }
        }

        internal uint Write(NodeId nodeId, uint attributeId, string indexRange, object value)
        {
            lock (m_lock)
            {
                UaNode node;
                if (nodeId == null || !m_nodes.TryGetValue(nodeId, out node))
                {
                    return StatusCodes.BadNodeIdUnknown;
                }
                if (attributeId != Attributes.Value || node.NodeClass != NodeClass.Variable)
                {
                    return Read(nodeId, attributeId, null, 3).StatusCode == StatusCodes.Good ? StatusCodes.BadNotWritable : StatusCodes.BadAttributeIdInvalid;
                }
                if ((node.AccessLevel & AccessLevels.CurrentWrite) == 0)
                {
                    return StatusCodes.BadNotWritable;
                }
                object newValue = value;
                if (!string.IsNullOrEmpty(indexRange))
                {
                    uint status = IndexRange.Write(node.Value, indexRange, value, out newValue);
                    if (StatusCode.IsBad(status))
                    {
                        return status;
                    }
                }
                else if (value == null || value.GetType() != node.Value.GetType())
                {
                    return StatusCodes.BadTypeMismatch;
                }
                node.Value = newValue;
                node.Timestamp = DateTime.UtcNow;
                return StatusCodes.Good;
            }
        }

        /// <summary>
        /// All references of a node that match the description, or null for an unknown node.
        /// </summary>
        internal List<ReferenceDescription> Browse(BrowseDescription description)
        {
            UaNode node;
            if (description.NodeId == null || !m_nodes.TryGetValue(description.NodeId, out node))
            {
                return null;
            }
            return node.References.FindAll(reference =>
                (description.BrowseDirection == BrowseDirection.Both || reference.IsForward == (description.BrowseDirection == BrowseDirection.Forward))
                && (description.NodeClassMask == 0 || (description.NodeClassMask & (uint)reference.NodeClass) != 0)
                && IsOfType(reference.ReferenceTypeId, description.ReferenceTypeId, description.IncludeSubtypes));
        }

        private bool IsOfType(NodeId referenceType, NodeId wanted, bool includeSubtypes)
        {
            if (NodeId.IsNull(wanted))
            {
                return true;
            }
            for (NodeId type = referenceType; type != null; type = includeSubtypes && m_referenceSupertypes.ContainsKey(type) ? m_referenceSupertypes[type] : null)
            {
                if (type.Equals(wanted))
                {
                    return true;
                }
            }
            return false;
        }

        private UaNode Add(UaNode parent, NodeId referenceType, UaNode node)
        {
            m_nodes.Add(node.NodeId, node);
            if (parent != null)
            {
                parent.References.Add(Reference(referenceType, true, node));
                node.References.Add(Reference(referenceType, false, parent));
            }
            return node;
        }

        private static ReferenceDescription Reference(NodeId referenceType, bool isForward, UaNode target)
        {
            return new ReferenceDescription
            {
                ReferenceTypeId = referenceType,
                IsForward = isForward,
                NodeId = new ExpandedNodeId(target.NodeId),
                BrowseName = target.BrowseName,
                DisplayName = target.DisplayName,
                NodeClass = target.NodeClass,
                TypeDefinition = new ExpandedNodeId(target.TypeDefinition)
            };
        }

        private UaNode AddVariable(UaNode parent, string name, object value, bool writable)
        {
            UaNode node = new UaNode(new NodeId(name, 2), NodeClass.Variable, name.Substring(name.IndexOf('.') + 1), ObjectIds.BaseDataVariableType);
            node.DataType = new NodeId((uint)Codec.GetBuiltInType(value is Array ? value.GetType().GetElementType() : value.GetType()), 0);
            node.ValueRank = value is Array ? ValueRanks.OneDimension : ValueRanks.Scalar;
            node.AccessLevel = (byte)(AccessLevels.CurrentRead | (writable ? AccessLevels.CurrentWrite : 0));
            node.Value = value;
            bool organized = parent.TypeDefinition.Equals(ObjectIds.FolderType);
            return Add(parent, organized ? ReferenceTypeIds.Organizes : ReferenceTypeIds.HasComponent, node);
        }
    }
}
