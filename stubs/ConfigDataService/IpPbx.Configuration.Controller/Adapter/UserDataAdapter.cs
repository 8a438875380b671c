// Stand-in for the CDS user and login adapters: users ("Users"), SIP credentials
// ("SipCredentials") and administrative profiles ("AdminProfiles") in the stand-in's store.
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model;
using IpPbx.Configuration.Model.Entities;
using IpPbxCDSSharedServiceLib.Security;
using SWConfigDataSharedLib.Security;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class UserDataAdapter
    {
        public UserDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// Adds or replaces the user's credentials for the SIP user ID.
        /// </summary>
        public void PutSipCredentials(SipCredentials credentials)
        {
            StoreList.Update<SipCredentials>(SipCredentials.StoreKey, list =>
            {
                list.RemoveAll(x => x.UserID == credentials.UserID && x.SIPUserID == credentials.SIPUserID);
                list.Add(credentials);
            });
        }

        public List<AdminProfile> GetAdministratorProfiles(bool withEntries)
        {
            var profiles = StoreList.Read<AdminProfile>(AdminProfile.StoreKey);
            if (!withEntries)
            {
                profiles.ForEach(x => x.AdminProfileEntries = new List<AdminProfileEntry>());
            }
            return profiles;
        }
    }

    public class LoginDataAdapter
    {
        public LoginDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// Turns the users' legacy SIP passwords into SIP credentials (digest hash for the realm)
        /// and drops them; returns the names of the users migrated.
        /// </summary>
        public List<string> MigrateUserCredentials(string realm, out List<SipCredentials> sipCredentials)
        {
            var migrated = new List<SipCredentials>();
            var names = new List<string>();
            var crypt = new SCrypt();
            StoreList.Update<User>(User.StoreKey, users =>
            {
                foreach (var user in users.Where(x => x.LegacySipPassword != null && !string.IsNullOrEmpty(x.SIPUserID)))
                {
                    migrated.Add(new SipCredentials
                    {
                        UserID = user.UserID,
                        DeviceConfigType = DeviceConfigType.LineRegister,
                        DeviceID = string.Empty,
                        SIPUserID = user.SIPUserID,
                        SIPUserName = user.SIPUserName,
                        SipPasswordHash = PasswordHasher.Md5HashPassword(user.SIPUserName, realm, crypt.DecryptDES(user.LegacySipPassword))
                    });
                    names.Add(user.Name);
                    user.LegacySipPassword = null;
                }
            });
            sipCredentials = migrated;
            return names;
        }
    }
}
