// Stand-in for the CDS entities of locations and calling-rights (access) profiles, stored by the
// stand-in as lists under "Locations" and "AccessProfiles".
namespace IpPbx.Configuration.Model.Entities
{
    public class Location
    {
        public const string StoreKey = "Locations";

        public int LocationID { get; set; }

        public string Name { get; set; }

        public string TimeZone { get; set; }

        public bool IsDefault { get; set; }
    }

    public class AccessProfile
    {
        public const string StoreKey = "AccessProfiles";

        public int ProfileID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
