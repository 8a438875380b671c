/*
 * Creates or updates the conference user in the configuration data store and records its name in
 * the ConferenceMgr service options in the registry. When ConferenceMgr is not installed,
 * ValidateParameter and DoWork both return early. DoWork connects through a LibManager and asks
 * FindExistingUser for a user with internal name "conf", which may replace the requested name with
 * the stored one. It then forces the user's call, login and forwarding fields, binds the user to
 * the service's Windows account, writes it back, and stores the final name as "ConferenceUser".
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using ConfigurationTasks.Properties;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using Microsoft.Win32;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataSharedLib.Exceptions;
using System.Security.Permissions;
using System.Security.Principal;

namespace ConfigurationTasks
{
    [ConfigurationTask]
    public class ConferenceManagerConfigTask : IpPbxBaseConfigurationTask
    {
        /// <summary>
        /// FindExistingUser filters on this value and DoWork writes it to ShortName, so changing it
        /// stops users created earlier from being found.
        /// </summary>
        const string UserConferenceMgrInternalName = "conf";

        public override bool ValidateParameter()
        {
            LogMessage(TraceEventType.Information, "start...");
            bool success = true;

            if (!IpPbxServices.IsInstalled("ConferenceMgr"))
            {
                return true;
            }

            // The &= operator runs both checks even after one of them fails.
            success &= IsParameterPresent("IpPbxServerName");
            success &= IsParameterPresent("ConferenceMgrUsername");

            LogMessage(TraceEventType.Information, "done, result={0}", success);
            return success;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");

            if (!IpPbxServices.IsInstalled("ConferenceMgr"))
            {
                LogMessage(TraceEventType.Information, "{0} not installed, nothing to do.", "ConferenceMgr");
                return;
            }

            LibManager cdsLibMgr;
            try
            {
                // A connection failure is logged and then returns, so DoWork ends without an
                // exception and nothing below runs.
                cdsLibMgr = UtilityMethods.GetDefaultLibManager((string)Parameters["IpPbxServerName"], "", "");
            }
            catch (SBaseException sbe)
            {
                LogException(TraceEventType.Error, sbe, "Connection to ConfigDataStore failed");
                return;
            }
            UserEnum userEnum = cdsLibMgr.GetUserEnum();

            bool existingUserFound = false;

            // Passed by ref: when exactly one "conf" user exists, its stored Name replaces this
            // parameter for both the user and the registry value.
            string conferenceUserName = (string)Parameters["ConferenceMgrUserName"];
            var currentUserEntry = FindExistingUser(userEnum, ref conferenceUserName);

            // Create new user if not existing
            if (currentUserEntry == null)
            {
                currentUserEntry = new UserEntry();
            }
            else
            {
                existingUserFound = true;
            }

            GlobalConfigItems globalConfigItems = cdsLibMgr.GetGlobalConfigItems();

            // These fields are forced on every run, for new and existing users alike. Name takes
            // conferenceUserName, so with several "conf" users a stored "Conference" matched by
            // the parameter "conference" is renamed "conference".
            currentUserEntry.CodecG711 = true;
            currentUserEntry.CodecG729 = true;
            currentUserEntry.CodecT38 = false;
            currentUserEntry.ConferenceUser = true;
            currentUserEntry.FaxType = FaxType.NoFax;
            currentUserEntry.Locked = false;
            currentUserEntry.Name = conferenceUserName;
            currentUserEntry.ProfileID = globalConfigItems.ReadGlobalConfigIntItem("Setup", "AccessProfile", "NoCallsId", 1);
            currentUserEntry.ShortName = ConferenceManagerConfigTask.UserConferenceMgrInternalName;
            currentUserEntry.SIPLoginAllowed = false;
            currentUserEntry.WindowsLoginAllowed = true;
            currentUserEntry.IpPbxLoginAllowed = false;
            currentUserEntry.AdminProfileID = globalConfigItems.DefaultAdminProfileID;
            currentUserEntry.DefaultFwd = 0;
            currentUserEntry.FwdOnBusy = 0;
            currentUserEntry.FwdOnNoAnswer = 0;
            currentUserEntry.SetFwdOnNoAnswerTimeoutDefaultValue();
            currentUserEntry.FwdSecCall = 0;

            // Only null fields are filled, so an existing user's comment, location and feature
            // profile are kept.
            if (currentUserEntry.IsCommentNull)
                currentUserEntry.Comment = Resources.UserConferenceDescription;
            if (currentUserEntry.IsLocationIDNull)
                currentUserEntry.LocationID = globalConfigItems.DefautLocationID;
            if (currentUserEntry.IsFeatureProfileIDNull)
                currentUserEntry.FeatureProfileID = globalConfigItems.DefaultEmptyFeatureProfileID;

            using (var userNTAccountEntry = new UserNTAccountEntry())
            {
                // Stores the SID string, not the account name, of the account GetAccount reports
                // for ConferenceMgr.
                using (var sc = new ServiceController("ConferenceMgr"))
                    userNTAccountEntry.NTAccount = sc.GetAccount().Translate(typeof(SecurityIdentifier)).ToString();

                // RemoveAll before Add makes this entry the user's only NT account binding.
                currentUserEntry.UserNTAccountEntryCollection.RemoveAll();
                currentUserEntry.UserNTAccountEntryCollection.Add(userNTAccountEntry);
            }

            if (existingUserFound == false)
                userEnum.PrimaryCollection.Add(currentUserEntry);
            userEnum.Update();

            userEnum.FreeForReuse();

            //write registry information

            using var cfgMgrServiceConfigRegistryKey = UtilityMethods.OpenOEMServiceOptionsKey("ConferenceMgr");

            // With a null key the user is still saved, but no registry value is written.
            if (cfgMgrServiceConfigRegistryKey != null)
                cfgMgrServiceConfigRegistryKey.SetValue("ConferenceUser", conferenceUserName);

            LogMessage(TraceEventType.Information, "finished");
        }

        /// <summary>
        /// Zero matches give null, and exactly one match is returned whatever its name. Several
        /// matches are narrowed by FindMatchingUser, which may also give null. An SBaseException
        /// from the filter is logged and rethrown, which ends DoWork.
        /// </summary>
        private UserEntry FindExistingUser(UserEnum userEnum, ref string conferenceUserName)
        {
            UserEntry existingUserEntry = null;

            try
            {
                userEnum.ExecuteInternalNameFilter(UserConferenceMgrInternalName, new SWConfigDataClientLib.Data.OrderByList());

                //if there is exactly 1 user with internal name conf -> we use it
                if (userEnum.Count() == 1)
                {
                    userEnum.MoveFirst();
                    existingUserEntry = userEnum.GetCurrentObject();
                    conferenceUserName = existingUserEntry.Name;
                    return (existingUserEntry);
                }

                if (userEnum.Count() > 1)
                {
                    existingUserEntry = FindMatchingUser(userEnum, conferenceUserName);
                }
            }
            catch (SBaseException se)
            {
                LogException(TraceEventType.Information, se, "Conference user not found, will create one");
                throw;
            }
            return existingUserEntry;
        }

        /// <summary>
        /// Returns the first entry whose Name equals the requested name under an ordinal,
        /// case-insensitive comparison. When none matches it returns null, and DoWork then creates
        /// a new user.
        /// </summary>
        private static UserEntry FindMatchingUser(UserEnum userEnum, string conferenceUserName)
        {
            return userEnum.PrimaryCollection.Cast<UserEntry>()
            .FirstOrDefault(existingUserEntry =>
                string.Compare(
                    existingUserEntry.Name,
                    conferenceUserName,
                    StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
