// Stand-in for the CDS feature profile adapter: the feature list ("FeatureList") and feature
// profiles ("FeatureProfiles") in the stand-in's store.
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class FeatureProfileDataAdapter
    {
        public FeatureProfileDataAdapter(string connectionString)
        {
        }

        public void RemoveFeaturesFromListAndProfiles(IEnumerable<Guid> features)
        {
            var remove = features.ToList();
            Remove(remove.Contains);
        }

        public void RemoveUnknownFeaturesFromListAndProfiles(List<Guid> knownFeatures)
        {
            Remove(x => !knownFeatures.Contains(x));
        }

        private static void Remove(Predicate<Guid> match)
        {
            StoreList.Update<Guid>("FeatureList", list => list.RemoveAll(match));
            StoreList.Update<FeatureProfile>(FeatureProfile.StoreKey, profiles => profiles.ForEach(x => x.FeatureIDs.RemoveAll(match)));
        }
    }
}
