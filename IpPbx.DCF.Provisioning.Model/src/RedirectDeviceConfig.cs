/*
 * Input for GetRedirectDeviceProvisioning: a device's MAC, phone id and provisioning URL.
 */
namespace IpPbx.DCF.Provisioning.Model
{
    public class RedirectDeviceConfig
    {
        public string MacAddress { get; set; }

        public string PhoneId { get; set; }

        public string ProvisioningUrl { get; set; }
    }
}
