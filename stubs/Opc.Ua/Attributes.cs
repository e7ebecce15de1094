// Stand-in for the OPC UA client stack: the attribute ids the program reads and writes.
namespace Opc.Ua
{
    public static class Attributes
    {
        public const uint NodeClass = 2;
        public const uint BrowseName = 3;
        public const uint DisplayName = 4;
        public const uint Value = 13;
        public const uint DataType = 14;
        public const uint ValueRank = 15;
        public const uint AccessLevel = 17;
        public const uint UserAccessLevel = 18;
    }
}
