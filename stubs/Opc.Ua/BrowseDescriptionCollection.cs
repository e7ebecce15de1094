// Stand-in for the OPC UA client stack: a list of nodes to browse.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class BrowseDescriptionCollection : List<BrowseDescription>
    {
    }
}
