// Stand-in for the CDS entity of a Windows account granted an administrative profile, stored by
// the stand-in as a list under "AdminUsers".
namespace IpPbx.Configuration.Model.Entities
{
    public class AdminUser
    {
        public const string StoreKey = "AdminUsers";

        public int UserId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The account name (DOMAIN\user) or, when IsSid, its security identifier.
        /// </summary>
        public string Account { get; set; }

        public bool IsSid { get; set; }

        public string AdminProfileName { get; set; }
    }
}
