// Stand-in for the CDS entity of the remote connector configuration: whether remote access is on and
// its authentication and connector endpoints.
namespace IpPbx.Configuration.Model.Entities
{
    public class RemoteConnectorEndpoint
    {
        public string Host { get; set; } = string.Empty;

        public int Port { get; set; }
    }

    public class RemoteConnectorConfig
    {
        public bool Enabled { get; set; }

        public RemoteConnectorEndpoint AuthenticationEndpoint { get; set; } = new RemoteConnectorEndpoint();

        public RemoteConnectorEndpoint ConnectorEndpoint { get; set; } = new RemoteConnectorEndpoint();
    }
}
