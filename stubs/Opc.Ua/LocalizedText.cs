// Stand-in for the OPC UA client stack: a text with an optional locale.
namespace Opc.Ua
{
    public class LocalizedText
    {
        private readonly string m_locale;
        private readonly string m_text;

        public LocalizedText(string text)
            : this(null, text)
        {
        }

        public LocalizedText(string locale, string text)
        {
            m_locale = locale;
            m_text = text;
        }

        public string Locale
        {
            get { return m_locale; }
        }

        public string Text
        {
            get { return m_text; }
        }

        public override string ToString()
        {
            return m_text ?? string.Empty;
        }
    }
}
