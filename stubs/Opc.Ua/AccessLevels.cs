// Stand-in for the OPC UA client stack: the AccessLevel attribute bits.
namespace Opc.Ua
{
    public static class AccessLevels
    {
        public const byte CurrentRead = 1;
        public const byte CurrentWrite = 2;
    }
}
