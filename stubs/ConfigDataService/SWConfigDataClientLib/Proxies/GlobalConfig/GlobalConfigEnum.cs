// Stand-in for the CDS global configuration facade: the remote connector configuration, stored by
// the stand-in under "RemoteConnectorConfig".
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataClientLib.Proxies.GlobalConfig
{
    public class GlobalConfigEnum
    {
        private const string RemoteConnectorConfigKey = "RemoteConnectorConfig";

        /// <summary>
        /// A configuration that was never saved reads as a disabled one with no hosts on the default
        /// ports (authentication 9101, connector 16203), as on a fresh system.
        /// </summary>
        public RemoteConnectorConfig GetRemoteConnectorConfig()
        {
            return Store.Read<RemoteConnectorConfig>(RemoteConnectorConfigKey) ?? new RemoteConnectorConfig
            {
                AuthenticationEndpoint = { Port = 9101 },
                ConnectorEndpoint = { Port = 16203 },
            };
        }

        public void SaveRemoteConnectorConfig(RemoteConnectorConfig remoteConnectorConfig)
        {
            Store.Write(RemoteConnectorConfigKey, remoteConnectorConfig);
        }
    }
}
