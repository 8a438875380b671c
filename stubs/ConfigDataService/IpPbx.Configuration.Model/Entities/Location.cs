// Stand-in for the CDS entities of locations and calling-rights (access) profiles, stored by the
// stand-in as lists under "Locations" and "AccessProfiles".
using System.Collections.Generic;

namespace IpPbx.Configuration.Model.Entities
{
    public class Location
    {
        public const string StoreKey = "Locations";

        public int LocationID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The system time zone ID.
        /// </summary>
        public string TimeZone { get; set; }

        public bool IsDefault { get; set; }

        public string CountryCode { get; set; }

        public string AreaCode { get; set; }

        public string InternationalCallPrefix { get; set; }

        public string LongDistCallPrefix { get; set; }

        public List<string> PublicAccessPrefixes { get; set; } = new List<string>();

        public string DefaultPublicAccessPrefix { get; set; }
    }

    public class AccessProfile
    {
        public const string StoreKey = "AccessProfiles";

        public int ProfileID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The called party patterns in order, each allowed or denied.
        /// </summary>
        public List<AccessProfileItem> Items { get; set; } = new List<AccessProfileItem>();
    }

    public class AccessProfileItem
    {
        public string CalledParty { get; set; }

        public bool Deny { get; set; }
    }
}
