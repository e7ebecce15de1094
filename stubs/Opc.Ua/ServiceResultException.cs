// Stand-in for the OPC UA client stack: the exception every failed service call or transport error raises.
using System;

namespace Opc.Ua
{
    public class ServiceResultException : Exception
    {
        private readonly uint m_statusCode;
        private readonly LocalizedText m_localizedText;

        internal ServiceResultException(uint statusCode, string message)
            : base(message ?? string.Empty)
        {
            m_statusCode = statusCode;
            if (!string.IsNullOrEmpty(message))
            {
                m_localizedText = new LocalizedText(message);
            }
        }

        public ServiceResultException(Exception e, uint defaultCode)
            : base(e.Message, e)
        {
            ServiceResultException sre = e as ServiceResultException;
            m_statusCode = (sre != null) ? sre.StatusCode : defaultCode;
            m_localizedText = (sre != null) ? sre.LocalizedText : null;
        }

        public uint StatusCode
        {
            get { return m_statusCode; }
        }

        public LocalizedText LocalizedText
        {
            get { return m_localizedText; }
        }
    }
}
