// Stand-in for the OPC UA client stack: a list of references found by a browse.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
    }
}
