// Stand-in for the CDS remote connector data adapter: its configuration kept in the stand-in's
// store under "RemoteConnectorConfig", its passwords as global config items.
using System;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataLib.Datamanager;
using SWConfigDataSharedLib.Config;
using SWConfigDataSharedLib.Security;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class RemoteConnectorDataAdapter
    {
        public RemoteConnectorDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// The server and client passwords of the remote connector (RemoteConnector/Security),
        /// created on first use.
        /// </summary>
        public static Tuple<string, string> GetServerAndClientPassword(SDBConnection connection)
        {
            return Tuple.Create(Password("ServerPassword"), Password("ClientPassword"));
        }

        private static string Password(string key)
        {
            var config = new DMGlobalConfig(null);
            var crypt = new SCrypt();
            if (config.ReadGlobalConfigItem("RemoteConnector", "Security", key) is byte[] stored)
            {
                return crypt.DecryptDES(stored);
            }
            var password = SRandomPassword.Generate(20);
            config.WriteGlobalConfigItem("RemoteConnector", "Security", key, crypt.EncryptDES(password));
            return password;
        }

        /// <summary>
        /// The stored configuration; null when there is none unless createDefault.
        /// </summary>
        public RemoteConnectorConfig GetRemoteConnectorConfig(bool createDefault)
        {
            return Store.Read<RemoteConnectorConfig>(RemoteConnectorConfig.StoreKey) ?? (createDefault ? new RemoteConnectorConfig() : null);
        }

        /// <summary>
        /// Gives an enabled configuration without client certificate expiry date one (825 days on).
        /// </summary>
        public void SetMissingExpirationDates()
        {
            var config = this.GetRemoteConnectorConfig(false);
            if (config != null && config.Enabled && config.ClientCertificateExpirationDate == null)
            {
                config.ClientCertificateExpirationDate = DateTime.Today.AddDays(825);
                Store.Write(RemoteConnectorConfig.StoreKey, config);
            }
        }
    }
}
