// Stand-in for the OPC UA client stack: a list of read results.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class DataValueCollection : List<DataValue>
    {
    }
}
