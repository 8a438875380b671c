// Stand-in for the CDS global configuration facade: the global configuration row (see
// GlobalConfigEntry) and the remote connector configuration, stored by the stand-in under
// "RemoteConnectorConfig".
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib.Proxies.GlobalConfig
{
    public class GlobalConfigEnum
    {
        private const string RemoteConnectorConfigKey = "RemoteConnectorConfig";

        /// <summary>
        /// The global configuration rows read or added; Update saves them.
        /// </summary>
        public List<GlobalConfigEntry> PrimaryCollection { get; } = new List<GlobalConfigEntry>();

        /// <summary>
        /// Reads the global configuration; a store that holds none throws SConfigException.
        /// </summary>
        public GlobalConfigEntry GetCurrentObject()
        {
            if (!GlobalConfigEntry.Exists())
            {
                throw new SConfigException("The global configuration does not exist.");
            }
            var entry = GlobalConfigEntry.Read();
            this.PrimaryCollection.Add(entry);
            return entry;
        }

        public void Update()
        {
            this.PrimaryCollection.ForEach(x => x.Update(false));
        }

        public void FreeForReuse()
        {
            this.PrimaryCollection.Clear();
        }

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
