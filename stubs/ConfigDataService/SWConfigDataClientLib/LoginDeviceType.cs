// Stand-in for the CDS client library's login device types of users and of the global
// configuration; the 3pcc service names its type in the C style too.
namespace SWConfigDataClientLib
{
    public enum LoginDeviceType
    {
        SoftPhone,
        Signaling,
        ThirdPartyCallControl,
        Other,
        LOGIN_DEV_TYPE_THIRD_PARTY_CALL_CONTROL = ThirdPartyCallControl,
    }
}
