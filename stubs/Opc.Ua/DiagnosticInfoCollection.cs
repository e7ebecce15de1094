// Stand-in for the OPC UA client stack: a list of diagnostic infos (the stand-in returns none).
using System.Collections.Generic;

namespace Opc.Ua
{
    public class DiagnosticInfoCollection : List<object>
    {
    }
}
