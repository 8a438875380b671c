// Stand-in for the CDS entity of a user group, stored by the stand-in as a list under "Groups".
namespace IpPbx.Configuration.Model.Entities
{
    public class Group
    {
        public const string StoreKey = "Groups";

        public int GroupId { get; set; }

        public string Name { get; set; }

        public int LocationId { get; set; }

        public int ProfileId { get; set; }
    }
}
