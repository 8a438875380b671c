// Stand-in for the CDS query parameters of the DCF device list.
using IpPbx.Configuration.Model.Entities;

namespace IpPbx.Configuration.Model.Parameters
{
    public class UserDcfDeviceQueryParameters
    {
        public DcfDeviceType DcfDeviceType { get; set; }
    }
}
