// Stand-in for the OPC UA client stack: a list of nodes to read.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class ReadValueIdCollection : List<ReadValueId>
    {
    }
}
