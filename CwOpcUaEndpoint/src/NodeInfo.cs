using System;
using Opc.Ua;
using Opc.Ua.Client;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// Tag of a node in the server tree and the object shown in the property grid for it. The
    /// attributes are read from the server by Update; until then only the node id is known.
    /// </summary>
    public class NodeInfo
    {
        /// <summary>
        /// The browse result this node stands for.
        /// </summary>
        public ReferenceDescription target;

        /// <summary>
        /// The node id text as used in a parameter file, e.g. "ns=2;s=Demo.Int32".
        /// </summary>
        public string _NodeId
        {
            get { return (target == null) ? null : target.NodeId.ToString(); }
        }

        public NodeClass NodeClass { get; private set; }

        public string BrowseName { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// The node id of the data type.
        /// </summary>
        public string DataType { get; private set; }

        /// <summary>
        /// The built-in type behind the data type.
        /// </summary>
        public BuiltInType UABuildInType { get; private set; }

        public int ValueRankInt { get; private set; }

        public byte AccessLevelByte { get; private set; }

        public byte UserAccessLevelByte { get; private set; }

        /// <summary>
        /// The current value: an array for an array node, an ExtensionObject for a structure.
        /// </summary>
        public object ItemValue { get; private set; }

        /// <summary>
        /// Reads the node's attributes from the server, one ReadValueId each. An attribute the
        /// server does not return (bad status) gets its default. A failed service call throws.
        /// </summary>
        public void Update(Session session, out NodeClass nodeClass)
        {
            NodeId nodeId = (NodeId)target.NodeId;
            uint[] attributeIds =
            {
                Attributes.NodeClass,
                Attributes.BrowseName,
                Attributes.DisplayName,
                Attributes.DataType,
                Attributes.ValueRank,
                Attributes.AccessLevel,
                Attributes.UserAccessLevel,
                Attributes.Value
            };
            ReadValueIdCollection nodesToRead = new ReadValueIdCollection();
            foreach (uint attributeId in attributeIds)
            {
                nodesToRead.Add(new ReadValueId { NodeId = nodeId, AttributeId = attributeId });
            }

            DataValueCollection results;
            DiagnosticInfoCollection diagnosticInfos;
            session.Read(null, 0, TimestampsToReturn.Neither, nodesToRead, out results, out diagnosticInfos);
            ClientBase.ValidateResponse(results, nodesToRead);

            object value = GoodValue(results[0]);
            NodeClass = (value == null) ? NodeClass.Unspecified : (NodeClass)Convert.ToInt32(value);
            value = GoodValue(results[1]);
            BrowseName = (value == null) ? null : value.ToString();
            value = GoodValue(results[2]);
            DisplayName = (value == null) ? null : value.ToString();
            NodeId dataTypeId = GoodValue(results[3]) as NodeId;
            DataType = (dataTypeId == null) ? null : dataTypeId.ToString();
            UABuildInType = (dataTypeId == null) ? BuiltInType.Null : DataTypes.GetBuiltInType(dataTypeId, session.TypeTree);
            value = GoodValue(results[4]);
            ValueRankInt = (value == null) ? ValueRanks.Scalar : Convert.ToInt32(value);
            value = GoodValue(results[5]);
            AccessLevelByte = (value == null) ? (byte)0 : Convert.ToByte(value);
            value = GoodValue(results[6]);
            UserAccessLevelByte = (value == null) ? (byte)0 : Convert.ToByte(value);
            ItemValue = GoodValue(results[7]);

            nodeClass = NodeClass;
        }

        /// <summary>
        /// The value of a result, or null when the result is missing or bad.
        /// </summary>
        static object GoodValue(DataValue result)
        {
            if (result == null || StatusCode.IsBad(result.StatusCode))
                return null;
            return result.Value;
        }
    }
}
