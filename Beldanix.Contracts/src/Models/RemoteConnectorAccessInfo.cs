/*
 * Host and port for the authentication endpoint and for the connector endpoint, without an enable
 * flag.
 */
namespace Beldanix.Contracts.Models
{
    public class RemoteConnectorAccessInfo
    {
        public string AuthenticationEndpointHost { get; set; }

        public int AuthenticationEndpointPort { get; set; }

        public string ConnectorEndpointHost { get; set; }

        public int ConnectorEndpointPort { get; set; }
    }
}
