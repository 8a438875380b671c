// Stand-in for the CDS federation adapter: federation endpoints kept in the stand-in's store under
// "FederationEndpoints".
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class FederationDataAdapter
    {
        public FederationDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// The endpoint of the type, null when there is none; tells whether it has credentials
        /// and whether authentication is on.
        /// </summary>
        public FederationEndpoint GetFederationEndpoint(FederationEndpointType type, out bool hasCredentials, out bool authenticationEnabled)
        {
            var endpoint = StoreList.Read<FederationEndpoint>(FederationEndpoint.StoreKey).Find(x => x.EndpointType == type);
            hasCredentials = endpoint?.Credential?.EncryptedPassword != null;
            authenticationEnabled = endpoint?.AuthenticationEnabled ?? false;
            return endpoint;
        }

        /// <summary>
        /// Sets the functions of the Microsoft Teams endpoint, when there is one.
        /// </summary>
        public void SetFederationEndpointFunctions(bool enabled, bool calendarSync, bool contactSync, PresenceStatusSyncMode presenceSyncMode)
        {
            StoreList.Update<FederationEndpoint>(FederationEndpoint.StoreKey, endpoints =>
            {
                var endpoint = endpoints.Find(x => x.EndpointType == FederationEndpointType.MsTeams);
                if (endpoint != null)
                {
                    endpoint.Enabled = enabled;
                    endpoint.CalendarSyncEnabled = calendarSync;
                    endpoint.ContactSyncEnabled = contactSync;
                    endpoint.PresenceSyncMode = presenceSyncMode;
                }
            });
        }

        public void AddFederationEndpoint(FederationEndpoint endpoint)
        {
            StoreList.Update<FederationEndpoint>(FederationEndpoint.StoreKey, endpoints =>
            {
                endpoints.RemoveAll(x => x.EndpointType == endpoint.EndpointType);
                endpoints.Add(endpoint);
            });
        }
    }
}
