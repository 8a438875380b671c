// Stand-in for the CDS login device types added as defaults on a database update.
namespace SWConfigData
{
    public enum DefaultLoginDeviceType
    {
        KEMKeyColorDisabled
    }
}
