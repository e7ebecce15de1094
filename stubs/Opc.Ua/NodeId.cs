// Stand-in for the OPC UA client stack: a node id with a numeric ("ns=2;i=5") or string ("ns=2;s=Demo.Int32") identifier.
using System.Globalization;

namespace Opc.Ua
{
    public class NodeId
    {
        public static readonly NodeId Null = new NodeId(0u, 0);

        private ushort m_namespaceIndex;
        private object m_identifier;

        internal NodeId(uint value, ushort namespaceIndex)
        {
            m_namespaceIndex = namespaceIndex;
            m_identifier = value;
        }

        internal NodeId(string value, ushort namespaceIndex)
        {
            m_namespaceIndex = namespaceIndex;
            m_identifier = value;
        }

        public NodeId(string text)
        {
            NodeId parsed = Parse(text);
            m_namespaceIndex = parsed.m_namespaceIndex;
            m_identifier = parsed.m_identifier;
        }

        internal ushort NamespaceIndex
        {
            get { return m_namespaceIndex; }
        }

        internal object Identifier
        {
            get { return m_identifier; }
        }

        /// <summary>
        /// Only the i= and s= forms, optionally after ns=, are parsed here; null or empty text and
        /// the g= (Guid) and b= (opaque) forms throw BadNodeIdInvalid. The library accepts the Guid
        /// and opaque forms and returns NodeId.Null for null or empty text.
        /// </summary>
        public static NodeId Parse(string text)
        {
            string rest = (text ?? string.Empty).Trim();
            ushort ns = 0;
            if (rest.StartsWith("ns="))
            {
                int p = rest.IndexOf(';');
                if (p < 0 || !ushort.TryParse(rest.Substring(3, p - 3), NumberStyles.None, CultureInfo.InvariantCulture, out ns))
                {
                    throw Invalid(text);
                }
                rest = rest.Substring(p + 1);
            }
            uint number;
            if (rest.StartsWith("i=") && uint.TryParse(rest.Substring(2), NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                return new NodeId(number, ns);
            }
            if (rest.StartsWith("s=") && rest.Length > 2)
            {
                return new NodeId(rest.Substring(2), ns);
            }
            throw Invalid(text);
        }

        public static bool IsNull(NodeId nodeId)
        {
            return nodeId == null || (nodeId.m_namespaceIndex == 0 && nodeId.m_identifier.Equals(0u));
        }

        private static ServiceResultException Invalid(string text)
        {
            return new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Invalid node id: '" + text + "'");
        }

        public override bool Equals(object obj)
        {
            NodeId other = obj as NodeId;
            return other != null && other.m_namespaceIndex == m_namespaceIndex && other.m_identifier.Equals(m_identifier);
        }

        public override int GetHashCode()
        {
            return m_namespaceIndex * 397 ^ m_identifier.GetHashCode();
        }

        public override string ToString()
        {
            string id = (m_identifier is uint ? "i=" : "s=") + m_identifier;
            return m_namespaceIndex == 0 ? id : "ns=" + m_namespaceIndex + ";" + id;
        }
    }
}
