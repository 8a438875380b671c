// Stand-in for the CDS entity of a user with its legacy SIP login, stored by the stand-in as a
// list under "Users".
namespace IpPbx.Configuration.Model.Entities
{
    public class User
    {
        public const string StoreKey = "Users";

        public int UserID { get; set; }

        public string Name { get; set; }

        public string SIPUserID { get; set; }

        public string SIPUserName { get; set; }

        /// <summary>
        /// A SIP password still kept in the old (encrypted) form; null once migrated.
        /// </summary>
        public byte[] LegacySipPassword { get; set; }
    }
}
