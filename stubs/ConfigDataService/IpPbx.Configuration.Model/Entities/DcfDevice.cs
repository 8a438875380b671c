// Stand-in for the CDS entities of provisioned (DCF) devices and firmware entries, stored by the
// stand-in as lists under "DcfDevices" and "FirmwareDcfs".
using System;

namespace IpPbx.Configuration.Model.Entities
{
    public enum DcfDeviceAction
    {
        None,
        Reconnect
    }

    public class DcfDevice
    {
        public const string StoreKey = "DcfDevices";

        public string MacAddress { get; set; }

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
