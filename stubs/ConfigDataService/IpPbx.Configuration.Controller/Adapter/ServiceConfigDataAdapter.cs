// Stand-in for the CDS service configuration adapter: service settings kept in the stand-in's
// store under "ServiceConfigurations".
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Info;
using SWConfigDataLib.Factories;
using SWConfigDataSharedLib.Tracing;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class ServiceConfigDataAdapter
    {
        public ServiceConfigDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// All settings, encrypted strings decrypted into ValueString.
        /// </summary>
        public List<ServiceConfiguration> GetServiceConfigurations(EncryptionCertificateProvider provider)
        {
            var settings = StoreList.Read<ServiceConfiguration>(ServiceConfiguration.StoreKey);
            foreach (var setting in settings.FindAll(x => x.ValueStringEncrypted != null))
            {
                setting.ValueString = provider.Decrypt(setting.ValueStringEncrypted);
            }
            return settings;
        }

        public void DeleteServiceConfiguration(string service, System.Action<ChangeInfo> changed)
        {
            var removed = new List<ServiceConfiguration>();
            StoreList.Update<ServiceConfiguration>(ServiceConfiguration.StoreKey, settings =>
            {
                removed = settings.FindAll(x => x.Service == service);
                settings.RemoveAll(x => x.Service == service);
            });
            foreach (var setting in removed)
            {
                changed(new ChangeInfo { Table = "ServiceSettings", Key = service + "/" + setting.HostName + "/" + setting.Key, Operation = "Delete" });
            }
        }

        /// <summary>
        /// The remote connector's client mode (RemoteConnector/ClientMode of the default settings), 0 when unset.
        /// </summary>
        public int GetRemoteConnectorClientMode(STraceInfo trace)
        {
            var setting = StoreList.Read<ServiceConfiguration>(ServiceConfiguration.StoreKey)
                .Find(x => x.Service == "RemoteConnector" && x.Key == "ClientMode" && x.Default);
            var mode = setting?.ValueDword ?? 0;
            trace.TraceVerbose("GetRemoteConnectorClientMode", "RemoteConnector client mode: {0}", mode);
            return mode;
        }
    }
}
