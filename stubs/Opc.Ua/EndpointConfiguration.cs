// Stand-in for the OPC UA client stack: transport settings for an endpoint (the operation timeout).
namespace Opc.Ua
{
    public class EndpointConfiguration
    {
        private EndpointConfiguration()
        {
        }

        internal int OperationTimeout { get; private set; }

        public static EndpointConfiguration Create(ApplicationConfiguration applicationConfiguration)
        {
            return new EndpointConfiguration { OperationTimeout = 15000 };
        }
    }
}
