// Stand-in for the OPC UA client stack: the encoding of an extension object body.
namespace Opc.Ua
{
    public enum ExtensionObjectEncoding
    {
        None = 0,
        Binary = 1
    }
}
