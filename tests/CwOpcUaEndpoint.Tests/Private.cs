using System.Reflection;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// Reaches the forms' private controls and handlers, as the designer's event wiring does.
    /// </summary>
    public static class Private
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, Flags).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, Flags).Invoke(o, args);
        }
    }
}
