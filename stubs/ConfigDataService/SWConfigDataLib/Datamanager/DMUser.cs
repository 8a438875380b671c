// Stand-in for the CDS data manager of users: kept in the stand-in's store under "Users".
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataLib.Datamanager
{
    public class DMUser
    {
        public DMUser(string connectionString)
        {
        }

        /// <summary>
        /// The number of users, -1 when the store has no user table.
        /// </summary>
        public int GetUserCount()
        {
            var users = Store.Read<System.Collections.Generic.List<User>>(User.StoreKey);
            return users == null ? -1 : users.Count;
        }
    }
}
