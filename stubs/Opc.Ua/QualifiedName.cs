// Stand-in for the OPC UA client stack: a name qualified by a namespace index ("2:Name").
namespace Opc.Ua
{
    public class QualifiedName
    {
        internal QualifiedName(ushort namespaceIndex, string name)
        {
            NamespaceIndex = namespaceIndex;
            Name = name;
        }

        internal ushort NamespaceIndex { get; private set; }

        internal string Name { get; private set; }

        public static QualifiedName Parse(string text)
        {
            int p = text.IndexOf(':');
            ushort ns;
            if (p > 0 && ushort.TryParse(text.Substring(0, p), out ns))
            {
                return new QualifiedName(ns, text.Substring(p + 1));
            }
            return new QualifiedName(0, text);
        }

        public override string ToString()
        {
            return NamespaceIndex == 0 ? Name : NamespaceIndex + ":" + Name;
        }
    }
}
