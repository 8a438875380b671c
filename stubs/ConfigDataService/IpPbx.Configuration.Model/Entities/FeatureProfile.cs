// Stand-in for the CDS entity of a feature profile (a named set of feature IDs), stored by the
// stand-in as a list under "FeatureProfiles".
using System;
using System.Collections.Generic;

namespace IpPbx.Configuration.Model.Entities
{
    public class FeatureProfile
    {
        public const string StoreKey = "FeatureProfiles";

        public int FeatureProfileID { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public List<Guid> FeatureIDs { get; set; } = new List<Guid>();
    }
}
