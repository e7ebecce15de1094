// Stand-in for the OPC UA client stack: a list of byte strings (browse continuation points).
using System.Collections.Generic;

namespace Opc.Ua
{
    public class ByteStringCollection : List<byte[]>
    {
    }
}
