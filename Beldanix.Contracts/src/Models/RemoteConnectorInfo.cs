/*
 * Remote connector state: the enable flag plus the same two host and port pairs as
 * RemoteConnectorAccessInfo.
 */
namespace Beldanix.Contracts.Models
{
    public class RemoteConnectorInfo
    {
        public bool EnableRemoteAccess { get; set; }

        public string AuthenticationEndpointHost { get; set; }

        public int AuthenticationEndpointPort { get; set; }

        public string ConnectorEndpointHost { get; set; }

        public int ConnectorEndpointPort { get; set; }
    }
}
