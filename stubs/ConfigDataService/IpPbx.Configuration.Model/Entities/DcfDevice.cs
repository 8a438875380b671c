// Stand-in for the CDS entities of provisioned (DCF) devices, the protocol they provision with, and
// firmware entries, stored by the stand-in as lists under "DcfDevices" and "FirmwareDcfs".
using System;

namespace IpPbx.Configuration.Model.Entities
{
    public enum DcfDeviceAction
    {
        None,
        Reconnect
    }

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

    public class DcfDevice
    {
        public const string StoreKey = "DcfDevices";

        public string MacAddress { get; set; }

        public string PhoneID { get; set; }

        public DcfDeviceType DcfDeviceType { get; set; }

        public ProvisioningProtocol ProvisioningProtocol { get; set; }

        public DcfDeviceAction Action { get; set; }

        public bool ResetFirmwareSync { get; set; }
    }

    public class FirmwareDcf
    {
        public const string StoreKey = "FirmwareDcfs";

        public string Model { get; set; }

        public string Version { get; set; }

        public DateTime? LastSync { get; set; }
    }
}
