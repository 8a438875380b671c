// Stand-in for the CDS entity of a Windows account granted an administrative profile, stored by
// the stand-in as a list under "AdminUsers".
using System;
using System.Collections.Generic;
using ConfigDataService.StandIn;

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

        /// <summary>
        /// The id of the account in the list: the one it already has, else the next free one.
        /// </summary>
        public static int UserIdFor(List<AdminUser> users, string account)
        {
            return users.Find(u => string.Equals(u.Account, account, StringComparison.OrdinalIgnoreCase))?.UserId
                ?? StoreList.NextId(users, u => u.UserId);
        }
    }
}
