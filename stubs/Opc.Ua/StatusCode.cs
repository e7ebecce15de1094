// Stand-in for the OPC UA client stack: a 32-bit OPC UA status code (top bit set = Bad).
namespace Opc.Ua
{
    public struct StatusCode
    {
        private readonly uint m_code;

        private StatusCode(uint code)
        {
            m_code = code;
        }

        public uint Code
        {
            get { return m_code; }
        }

        public static bool IsBad(StatusCode code)
        {
            return (code.m_code & 0x80000000) != 0;
        }

        public static bool IsNotBad(StatusCode code)
        {
            return !IsBad(code);
        }

        public static implicit operator StatusCode(uint code)
        {
            return new StatusCode(code);
        }

        public static bool operator ==(StatusCode a, StatusCode b)
        {
            return a.m_code == b.m_code;
        }

        public static bool operator !=(StatusCode a, StatusCode b)
        {
            return a.m_code != b.m_code;
        }

        public override bool Equals(object obj)
        {
            return obj is StatusCode && ((StatusCode)obj).m_code == m_code;
        }

        public override int GetHashCode()
        {
            return m_code.GetHashCode();
        }

        /// <summary>
        /// Prints 0x and eight hex digits, for example 0x80340000. The library's StatusCode prints
        /// the symbolic name instead, such as BadNodeIdUnknown.
        /// </summary>
        public override string ToString()
        {
            return "0x" + m_code.ToString("X8");
        }
    }
}
