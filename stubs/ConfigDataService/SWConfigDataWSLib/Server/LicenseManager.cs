// Stand-in for the CDS web service library's licence manager: the instance ID kept in the
// stand-in's store under "LicenseInstanceId".
using ConfigDataService.StandIn;

namespace SWConfigDataWSLib.Server
{
    public static class LicenseManager
    {
        public static string InstanceId
        {
            get { return Store.Read<string>("LicenseInstanceId"); }
            set { Store.Write("LicenseInstanceId", value); }
        }
    }
}
