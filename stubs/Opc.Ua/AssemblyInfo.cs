// Stand-in for the OPC UA client stack: lets the stand-in server reuse the internal wire codec.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("OpcUaServer")]
