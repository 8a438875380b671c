// Stand-in for the CDS model of a user's SIP credentials, stored by the stand-in as a list under
// "SipCredentials".
namespace IpPbx.Configuration.Model
{
    public enum DeviceConfigType
    {
        LineRegister
    }

    public class SipCredentials
    {
        public const string StoreKey = "SipCredentials";

        public int UserID { get; set; }

        public DeviceConfigType DeviceConfigType { get; set; }

        public string DeviceID { get; set; }

        public string SIPUserID { get; set; }

        public string SIPUserName { get; set; }

        public string SipPasswordHash { get; set; }
    }
}
