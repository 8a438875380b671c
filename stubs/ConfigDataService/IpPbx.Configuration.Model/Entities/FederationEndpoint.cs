// Stand-in for the CDS entities of a federation endpoint (e.g. Microsoft Teams) and its
// credentials, stored by the stand-in as a list under "FederationEndpoints".
namespace IpPbx.Configuration.Model.Entities
{
    public enum FederationEndpointType
    {
        None,
        MsTeams
    }

    public enum PresenceStatusSyncMode
    {
        Off
    }

    public enum UserSyncType
    {
        None,
        AdHoc
    }

    public enum CredentialType
    {
        Password,
        Secret
    }

    public class Credentials
    {
        public string UserName { get; set; }

        public CredentialType CredentialType { get; set; }

        public byte[] EncryptedPassword { get; set; }
    }

    public class FederationEndpoint
    {
        public const string StoreKey = "FederationEndpoints";

        public FederationEndpointType EndpointType { get; set; }

        public string DisplayName { get; set; }

        public bool Enabled { get; set; }

        public bool AuthenticationEnabled { get; set; }

        public bool CalendarSyncEnabled { get; set; }

        public bool ContactSyncEnabled { get; set; }

        public PresenceStatusSyncMode PresenceSyncMode { get; set; }

        public string ApplicationId { get; set; }

        public string DomainId { get; set; }

        public string MetadataDocument { get; set; }

        public string GraphApiUrl { get; set; }

        public Credentials Credential { get; set; }

        public UserSyncType UserSynchronization { get; set; }
    }
}
