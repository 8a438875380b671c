/*
 * Input for GetOpenVpnDeviceProvisioning: the device's MAC and phone id, its certificate chain,
 * certificate and private key, public host, port, protocol, and the provisioning URL.
 */
namespace IpPbx.DCF.Provisioning.Model
{
    public class OpenVpnDeviceConfig
    {
        public string MacAddress { get; set; }
        public string PhoneId { get; set; }
        public string CertificateChain { get; set; }
        public string Certificate { get; set; }
        public string PrivateKey { get; set; }
        public string PublicHost { get; set; }
        public int PublicPort { get; set; }
        public string Protocol { get; set; }
        public string VelvodexRps { get; set; }
        public string ProvisioningUrl { get; set; }
    }
}
