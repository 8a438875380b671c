// Stand-in for the CDS data manager of administrative access: Windows accounts granted an
// administrative profile, kept in the stand-in's store under "AdminUsers".
using System;
using System.Security.Principal;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataLib.Datamanager
{
    public class Security
    {
        public const string InstallAdministratorProfile = "IpPbxInstallAdministrator";

        public Security(string connectionString)
        {
        }

        public void addAdminWindowsUser(string account, bool isSid, string adminProfileName)
        {
            StoreList.Update<AdminUser>(AdminUser.StoreKey, users =>
            {
                var userId = AdminUser.UserIdFor(users, account);
                users.RemoveAll(x => x.IsSid == isSid && string.Equals(x.Account, account, StringComparison.OrdinalIgnoreCase)
                    && x.AdminProfileName == adminProfileName);
                users.Add(new AdminUser { UserId = userId, Account = account, IsSid = isSid, AdminProfileName = adminProfileName });
            });
        }

        public void removeAdminWindowsUser(string account, bool isSid)
        {
            StoreList.Update<AdminUser>(AdminUser.StoreKey, users =>
                users.RemoveAll(x => x.IsSid == isSid && string.Equals(x.Account, account, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Grants the profile to the local system account (SID S-1-5-18).
        /// </summary>
        public void AddSystemUser2AdminProfile(string adminProfileName)
        {
            this.addAdminWindowsUser(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Value, true, adminProfileName);
        }

        public void GrantRoleInstallAdministrator(IIdentity identity)
        {
            this.addAdminWindowsUser(identity.Name, false, InstallAdministratorProfile);
        }

        public void RevokeRoleInstallAdministrator()
        {
            StoreList.Update<AdminUser>(AdminUser.StoreKey, users => users.RemoveAll(x => x.AdminProfileName == InstallAdministratorProfile));
        }
    }
}
