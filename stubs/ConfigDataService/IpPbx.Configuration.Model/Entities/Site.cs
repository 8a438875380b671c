// Stand-in for the CDS entity of a site of an inter-site installation, stored by the stand-in as a
// list under "Sites".
namespace IpPbx.Configuration.Model.Entities
{
    public class Site
    {
        public const string StoreKey = "Sites";

        public int SiteId { get; set; }

        public string Name { get; set; }

        public bool IsLocal { get; set; }
    }
}
