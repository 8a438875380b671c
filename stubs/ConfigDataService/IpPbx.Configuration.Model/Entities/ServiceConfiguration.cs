// Stand-in for the CDS entity of one service setting (per service, host and key), stored by the
// stand-in as a list under "ServiceConfigurations".
namespace IpPbx.Configuration.Model.Entities
{
    public class ServiceConfiguration
    {
        public const string StoreKey = "ServiceConfigurations";

        public string Service { get; set; }

        public string HostName { get; set; }

        public string Key { get; set; }

        public bool Default { get; set; }

        public string ValueString { get; set; }

        public byte[] ValueStringEncrypted { get; set; }

        public int? ValueDword { get; set; }
    }
}
