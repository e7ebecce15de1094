// Stand-in for the OPC UA client stack: the references found from one node, and a continuation point when more remain.
namespace Opc.Ua
{
    public class BrowseResult
    {
        private ReferenceDescriptionCollection m_references = new ReferenceDescriptionCollection();

        public StatusCode StatusCode { get; set; }

        public ReferenceDescriptionCollection References
        {
            get { return m_references; }
            set { m_references = value; }
        }

        public byte[] ContinuationPoint { get; set; }
    }
}
