// Stand-in for the CDS entity of a user group with its members and status signalling relations,
// stored by the stand-in as a list under "Groups".
using System.Collections.Generic;

namespace IpPbx.Configuration.Model.Entities
{
    public class Group
    {
        public const string StoreKey = "Groups";

        public int GroupId { get; set; }

        public string Name { get; set; }

        public int LocationId { get; set; }

        public int ProfileId { get; set; }

        public string InternalName { get; set; }

        public string Comment { get; set; }

        public bool IsEveryoneGroup { get; set; }

        public List<GroupMember> Members { get; set; } = new List<GroupMember>();

        public List<SignalRelation> SignalRelations { get; set; } = new List<SignalRelation>();
    }

    public class GroupMember
    {
        public int UserID { get; set; }

        public int Position { get; set; }
    }

    /// <summary>
    /// Status signalling from the members of one group (on a site) to another group (on a site).
    /// </summary>
    public class SignalRelation
    {
        public int Type { get; set; }

        public int GroupId { get; set; }

        public int SiteId { get; set; }

        public int SignalToGroupId { get; set; }

        public int SignalToSiteId { get; set; }
    }
}
