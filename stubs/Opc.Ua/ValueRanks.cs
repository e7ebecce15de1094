// Stand-in for the OPC UA client stack: the ValueRank attribute values.
namespace Opc.Ua
{
    public static class ValueRanks
    {
        public const int ScalarOrOneDimension = -3;
        public const int Any = -2;
        public const int Scalar = -1;
        public const int OneDimension = 1;
        public const int TwoDimensions = 2;
    }
}
