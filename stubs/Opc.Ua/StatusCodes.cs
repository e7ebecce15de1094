// Stand-in for the OPC UA client stack: the status codes (real OPC UA values) the stand-ins use.
namespace Opc.Ua
{
    public static class StatusCodes
    {
        public const uint Good = 0x00000000;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadEncodingError = 0x80060000;
        public const uint BadDecodingError = 0x80070000;
        public const uint BadServiceUnsupported = 0x800B0000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadSessionIdInvalid = 0x80250000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadIndexRangeInvalid = 0x80360000;
        public const uint BadIndexRangeNoData = 0x80370000;
        public const uint BadNotWritable = 0x803B0000;
        public const uint BadContinuationPointInvalid = 0x804A0000;
        public const uint BadNoContinuationPoints = 0x804B0000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadConfigurationError = 0x80890000;
        public const uint BadNotConnected = 0x808A0000;
        public const uint BadConnectionClosed = 0x80AE0000;
    }
}
