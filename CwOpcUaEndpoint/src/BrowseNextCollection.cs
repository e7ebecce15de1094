using Opc.Ua;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// Tag of a "&lt;show next&gt;" node in the server tree: the browse results not shown yet.
    /// </summary>
    public class BrowseNextCollection
    {
        public ReferenceDescriptionCollection coll;
    }
}
