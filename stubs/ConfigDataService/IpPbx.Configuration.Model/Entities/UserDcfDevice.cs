// Stand-in for the CDS entity of a user's DCF device and the protocol it provisions with.
namespace IpPbx.Configuration.Model.Entities
{
    public enum DcfDeviceType
    {
        Phone,
    }

    public enum ProvisioningProtocol
    {
        Http,
        Https,
        Tftp,
    }

    public class UserDcfDevice
    {
        public string PhoneID { get; set; }

        public DcfDeviceType DcfDeviceType { get; set; }

        public ProvisioningProtocol ProvisioningProtocol { get; set; }
    }
}
