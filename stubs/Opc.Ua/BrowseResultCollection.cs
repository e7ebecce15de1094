// Stand-in for the OPC UA client stack: a list of browse results.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class BrowseResultCollection : List<BrowseResult>
    {
    }
}
