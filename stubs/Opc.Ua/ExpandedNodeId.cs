// Stand-in for the OPC UA client stack: a node id that may name another server ("svr=1;...") or a namespace URI ("nsu=...;...").
namespace Opc.Ua
{
    public class ExpandedNodeId
    {
        private readonly NodeId m_nodeId;
        private readonly string m_prefix;

        internal ExpandedNodeId(NodeId nodeId)
            : this(nodeId, string.Empty)
        {
        }

        private ExpandedNodeId(NodeId nodeId, string prefix)
        {
            m_nodeId = nodeId;
            m_prefix = prefix;
        }

        public bool IsAbsolute
        {
            get { return m_prefix.Length > 0 && m_prefix != "svr=0;"; }
        }

        public static ExpandedNodeId Parse(string text)
        {
            string rest = (text ?? string.Empty).Trim();
            string prefix = string.Empty;
            int p;
            while ((rest.StartsWith("svr=") || rest.StartsWith("nsu=")) && (p = rest.IndexOf(';')) > 0)
            {
                prefix += rest.Substring(0, p + 1);
                rest = rest.Substring(p + 1);
            }
            return new ExpandedNodeId(NodeId.Parse(rest), prefix);
        }

        public static explicit operator NodeId(ExpandedNodeId value)
        {
            return value == null ? null : value.m_nodeId;
        }

        /// <summary>
        /// Equality compares text, so "svr=0;i=85" differs from "i=85" here; the library compares
        /// server index, namespace URI and node id and treats them as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ExpandedNodeId && obj.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return m_prefix + m_nodeId;
        }
    }
}
