/*
 * Ensures that a user with internal name dcfPool exists in the configuration data store and forces
 * its settings to fixed values. DoWork connects through UtilityMethods.GetDefaultLibManager with
 * the server name parameter and empty credentials, and logs and stops if that throws
 * SBaseException. CreateOrUpdateDcfPoolUser then searches users by internal name and reuses the
 * first match or builds a new entry. It applies the settings and saves through the same UserEnum,
 * whether the user was found or new.
 */
using System.Diagnostics;
using IpPbxConfigurationEngine;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Data;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataSharedLib.Exceptions;

namespace ConfigurationTasks
{
    [ConfigurationTask]
    public class DcfConfigTask : IpPbxBaseConfigurationTask
    {
        /// <summary>
        /// Used both as the search key and as the user's Name and ShortName.
        /// </summary>
        private const string UserDcfPoolInternalName = "dcfPool";

        /// <summary>
        /// ValidateParameter is intended to check if all necessary Parameters and
        /// access to required external systems is available.
        /// It is the first method called in the InstallSequence.
        /// </summary>
        /// <returns>true if all validations were successfully</returns>
        public override bool ValidateParameter()
        {
            bool bResult = true;
            LogMessage(TraceEventType.Information, "start...");

            bResult &= base.ValidateParameter();
            // IpPbxServerName is required because DoWork casts it to string to connect.
            bResult &= IsParameterPresent("IpPbxServerName");

            LogMessage(TraceEventType.Information, "done, result={0}", bResult);
            return bResult;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");

            LibManager libManager;
            try
            {
                libManager = UtilityMethods.GetDefaultLibManager(
                    (string)Parameters["IpPbxServerName"],
                    "", "");
            }
            catch (SBaseException sBaseEx)
            {
                LogException(TraceEventType.Error, sBaseEx, "Connection to ConfigDataStore failed");
                return;
            }

            CreateOrUpdateDcfPoolUser(libManager);

            LogMessage(TraceEventType.Information, "finished");
        }

        /// <summary>
        /// Exceptions from the lookups or the update are not caught here and leave DoWork.
        /// </summary>
        private void CreateOrUpdateDcfPoolUser(LibManager libManager)
        {
            UserEnum userEnum = libManager.GetUserEnum();

            GlobalConfigItems globalConfigItems = libManager.GetGlobalConfigItems();

            // see if user exists
            LogMessage(TraceEventType.Verbose, "Search for dcfPool user");
            userEnum.ExecuteInternalNameFilter(UserDcfPoolInternalName, new OrderByList());

            // MoveFirst reports whether the filter found a user; this flag later also decides
            // whether to Add and which word the log uses.
            var retrieved = userEnum.MoveFirst();

            UserEntry user;
            if (!retrieved)
            {
                user = new UserEntry();

                // The FileStoreHash entry for UserDefaultDcfPoolSystem is reset to an empty string
                // only when the user is first created; an update leaves the stored value alone.
                globalConfigItems.WriteGlobalConfigItem("Setup", "FileStoreHash", "UserDefaultDcfPoolSystem", string.Empty);
            }
            else
            {
                user = userEnum.GetCurrentObject();
            }

            // These properties are rewritten on every run, so any manual change to them is
            // overwritten.
            user.CodecG711 = true;
            user.CodecG729 = true;
            user.CodecT38 = false;
            user.ConferenceUser = false;
            user.FaxType = FaxType.None;
            user.Locked = false;
            user.LoginDeviceType = LoginDeviceType.Signaling;
            user.Name = UserDcfPoolInternalName;
            // Falls back to 1 when the NoCallsId setting is absent.
            user.ProfileID = globalConfigItems.ReadGlobalConfigIntItem("Setup", "AccessProfile", "NoCallsId", 1);
            user.ShortName = UserDcfPoolInternalName;
            user.SIPLoginAllowed = true;
            user.WindowsLoginAllowed = false;
            user.IpPbxLoginAllowed = true;
            user.AdminProfileID = globalConfigItems.DefaultAdminProfileID;
            user.FeatureProfileID = globalConfigItems.DefaultEmptyFeatureProfileID;

            // Both list limits are set to 0 and all five forwarding fields are cleared to null on
            // every run.
            user.MaxPhoneCallListLen = 0;
            user.MaxRedialListLen = 0;
            user.SetDefaultFwdNull();
            user.SetFwdOnBusyNull();
            user.SetFwdOnNoAnswerNull();
            user.SetFwdOnNoAnswerTimeoutNull();
            user.SetFwdSecCallNull();

            // An existing location is kept; only a user without one gets the default location.
            if (user.IsLocationIDNull)
            {
                user.LocationID = globalConfigItems.DefautLocationID;
            }

            if (!retrieved)
            {
                // Only a new entry is added to the collection; a retrieved one already belongs to
                // the enumerator, and Update writes either case.
                userEnum.PrimaryCollection.Add(user);
            }

            userEnum.Update();
            // The enumerator is released only after Update has written the changes.
            userEnum.FreeForReuse();

            LogMessage(TraceEventType.Information, "dcfPool user '{0}' {1}", user.Name, retrieved ? "updated" : "created");
        }
    }
}
