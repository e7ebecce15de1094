// Stand-in for the OPC UA client stack: a list of values to write.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class WriteValueCollection : List<WriteValue>
    {
    }
}
