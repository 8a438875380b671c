/*
 * Makes sure the IpPbx3pcc service has a matching user in the configuration store. When the
 * service is installed, DoWork connects, looks up the user by the internal name "3pcc", creates it
 * if missing or updates it otherwise, and applies fixed codecs, login rules, profiles and cleared
 * forwarding. The user's Windows account list is replaced by the service's own logon account as a
 * SID string. The user name is then written to the service's options registry key. Validation and
 * work both succeed without action when the service is absent.
 */
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceProcess;
using ConfigurationTasks.Properties;
using SWConfigDataClientLib;
using SWConfigDataSharedLib.Exceptions;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using SWConfigDataClientLib.Proxies.Users;

namespace ConfigurationTasks
{
    /// <summary>
    /// Create three pcc service user.
    /// </summary>
    [ConfigurationTask]
    public class ThirdPartyCallControlConfigTask : IpPbxBaseConfigurationTask
    {
        /// <summary>
        /// Used both as the lookup filter and as the user's short name, so a later run finds the
        /// same user.
        /// </summary>
        private const string User3pccInternalName = "3pcc";

        public override void OnLoad()
        {
            base.OnLoad();
            IpPbxServiceControllerExtensions.GenerateConsoleOutput = false;
        }

        public override bool ValidateParameter()
        {
            LogMessage(TraceEventType.Information, "start...");

            // With the service absent, validation passes without checking IpPbxServerName, because
            // DoWork skips in that case too.
            if (!IpPbxServices.IsInstalled("IpPbx3pcc"))
            {
                return true;
            }

            bool retVal = true;

            retVal &= base.ValidateParameter();
            retVal &= IsParameterPresent("IpPbxServerName");

            LogMessage(TraceEventType.Information, "done, result={0}", retVal);

            return retVal;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");

            if (!IpPbxServices.IsInstalled("IpPbx3pcc"))
            {
                LogMessage(TraceEventType.Information, "{0} is not installed, skip this task.", "IpPbx3pcc");
                return;
            }

            LibManager libManager;
            try
            {
                libManager = UtilityMethods.GetDefaultLibManager((string)Parameters["IpPbxServerName"], "", "");
            }
            catch (SBaseException getConfigDataEx)
            {
                LogException(TraceEventType.Error, getConfigDataEx, "Connection to ConfigDataStore failed");
                return;
            }

            UserEnum userEnum = libManager.GetUserEnum();
            SWConfigDataClientLib.Proxies.GlobalConfig.GlobalConfigItems globalConfigItems = libManager.GetGlobalConfigItems();

            LogMessage(TraceEventType.Verbose, "Search for 3pcc service user");

            userEnum.ExecuteInternalNameFilter(User3pccInternalName, new SWConfigDataClientLib.Data.OrderByList());
            // A successful MoveFirst is taken to mean the user exists, and the current object is
            // then updated.
            bool user3pccExist = userEnum.MoveFirst();
            UserEntry user;

            if (!user3pccExist)
            {
                user = new UserEntry();
                // Only for a new user, an empty string is written to the global item named from
                // "UserDefault", the internal name and "System".
                globalConfigItems.WriteGlobalConfigItem("Setup", "FileStoreHash", "UserDefault" + User3pccInternalName + "System", string.Empty);
            }
            else
            {
                user = userEnum.GetCurrentObject();
            }

            // These values are applied on every run and overwrite changes made elsewhere. Comment
            // and location below are set only when empty.
            user.CodecG711 = true;
            user.CodecG729 = true;
            user.CodecT38 = false;
            user.ConferenceUser = false;
            user.FaxType = FaxType.FAX_TYPE_NONE;
            user.Locked = false;
            user.LoginDeviceType = LoginDeviceType.LOGIN_DEV_TYPE_THIRD_PARTY_CALL_CONTROL;
            user.Name = Resources.User3pccName;
            user.ProfileID = globalConfigItems.ReadGlobalConfigIntItem("Setup", "AccessProfile", "AllCallsId", 1);
            user.ShortName = User3pccInternalName;
            user.SIPLoginAllowed = false;
            user.WindowsLoginAllowed = true;
            user.IpPbxLoginAllowed = false;
            user.AdminProfileID = globalConfigItems.DefaultAdminProfileID;
            user.FeatureProfileID = globalConfigItems.DefaultEmptyFeatureProfileID;

            user.SetDefaultFwdNull();
            user.SetFwdOnBusyNull();
            user.SetFwdOnNoAnswerNull();
            user.SetFwdOnNoAnswerTimeoutNull();
            user.SetFwdSecCallNull();

            if (user.IsCommentNull)
            {
                user.Comment = Resources.User3pccUserDescription;
            }

            if (user.IsLocationIDNull)
            {
                user.LocationID = globalConfigItems.DefautLocationID;
            }

            UserNTAccountEntry userNTAccountEntry = new UserNTAccountEntry();

            using (ServiceController svcCtrlr3pcc = new ServiceController("IpPbx3pcc"))
            {
                // The service's logon account is translated to its SID string form.
                userNTAccountEntry.NTAccount = svcCtrlr3pcc.GetAccount().Translate(typeof(SecurityIdentifier)).ToString();
            }

            // Clearing first leaves the service account as the only linked Windows account.
            user.UserNTAccountEntryCollection.RemoveAll();
            user.UserNTAccountEntryCollection.Add(userNTAccountEntry);

            // A new user must be added to the collection before Update; an existing user is
            // already held by the enum.
            if (!user3pccExist)
            {
                userEnum.PrimaryCollection.Add(user);
            }

            userEnum.Update();
            userEnum.FreeForReuse();

            LogMessage(TraceEventType.Information, "3pcc service user '{0}' {1}", user.Name, user3pccExist ? "updated" : "created");

            // The user name is written only when the options key can be opened.
            var serviceOptionsKey = UtilityMethods.OpenOemServiceOptionsKey("IpPbx3pcc", true);
            if (serviceOptionsKey != null)
            {
                serviceOptionsKey.SetValue("3pccServiceUser", user.Name);
                serviceOptionsKey.Close();
            }

            LogMessage(TraceEventType.Information, "finished");
        }
    }
}
