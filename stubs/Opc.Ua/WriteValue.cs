// Stand-in for the OPC UA client stack: one attribute of one node to write.
namespace Opc.Ua
{
    public class WriteValue
    {
        private DataValue m_value = new DataValue();

        public NodeId NodeId { get; set; }

        public uint AttributeId { get; set; }

        public string IndexRange { get; set; }

        public DataValue Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
