// Stand-in for the CDS client library's feature profile enumeration over the stand-in's store list
// "FeatureProfiles" (IpPbx.Configuration.Model.Entities.FeatureProfile).
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataClientLib.Proxies.FeatureProfiles
{
    public class FeatureProfileEnum
    {
        private const string DeactivatedProfileName = "Deactivated";

        /// <summary>
        /// The ID of the profile named Deactivated, 0 when there is none.
        /// </summary>
        public int GetDeactivatedFeatureProfileId()
        {
            return StoreList.Read<FeatureProfile>(FeatureProfile.StoreKey).Find(x => x.Name == DeactivatedProfileName)?.FeatureProfileID ?? 0;
        }
    }
}
