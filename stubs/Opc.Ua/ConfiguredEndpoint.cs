// Stand-in for the OPC UA client stack: an endpoint description together with its transport settings.
namespace Opc.Ua
{
    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(object collection, EndpointDescription description, EndpointConfiguration configuration)
        {
            Description = description;
            Configuration = configuration ?? EndpointConfiguration.Create(null);
        }

        internal EndpointDescription Description { get; private set; }

        internal EndpointConfiguration Configuration { get; private set; }
    }
}
