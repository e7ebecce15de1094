// Stand-in for the OPC UA client stack: maps the namespace-0 data type ids i=1..i=25 to built-in types.
namespace Opc.Ua
{
    public static class DataTypes
    {
        public static BuiltInType GetBuiltInType(NodeId datatypeId, object typeTree)
        {
            // i=1 Boolean .. i=25 DiagnosticInfo carry the built-in type numbers; i=22 (Structure)
            // is ExtensionObject and i=24 (BaseDataType) is Variant.
            if (datatypeId == null || datatypeId.NamespaceIndex != 0 || !(datatypeId.Identifier is uint))
            {
                return BuiltInType.Null;
            }
            uint id = (uint)datatypeId.Identifier;
            return (id >= 1 && id <= 25) ? (BuiltInType)id : BuiltInType.Null;
        }
    }
}
