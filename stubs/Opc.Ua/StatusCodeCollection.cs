// Stand-in for the OPC UA client stack: a list of write results.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class StatusCodeCollection : List<StatusCode>
    {
    }
}
