using System.Resources;

namespace SWConfigDataUpdateLib.UpdateDACFx.DefaultFeautureProfilesTableAdapters
{
    public class DefaultFeatureProfiles
    {
    }
}
