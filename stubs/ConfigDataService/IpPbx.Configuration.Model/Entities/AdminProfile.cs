// Stand-in for the CDS entities of administrative profiles and their API roles, stored by the
// stand-in as a list under "AdminProfiles".
using System.Collections.Generic;

namespace IpPbx.Configuration.Model.Entities
{
    public class AdminProfile
    {
        public const string StoreKey = "AdminProfiles";

        public int AdminProfileID { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public short Type { get; set; }

        public bool Hidden { get; set; }

        public bool System { get; set; }

        public int RequiredSecurityLevel { get; set; }

        public List<AdminProfileEntry> AdminProfileEntries { get; set; } = new List<AdminProfileEntry>();
    }

    public class AdminProfileEntry
    {
        public string APIRoleName { get; set; }
    }
}
