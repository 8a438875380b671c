/*
 * Sets up default groups and user accounts in the configuration data store during setup, choosing
 * what to create from the features installed locally and from the task parameters. DoWork opens
 * one LibManager connection and then calls the group and user helpers in a fixed order: the
 * everyone group is created before the users that are added to it, and the AutoAttendant sales and
 * support groups follow the operator user. Each creator first looks up an existing entry by
 * internal name, short name or name, and then stops, updates that entry or adds a new one. A rerun
 * therefore finds the entries made earlier and reuses them. New users are appended to the everyone
 * group one position past the highest existing membership. The validation helpers guard the
 * administrator and generic service accounts and are bypassed in PowerCloud mode.
 */
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Data;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataClientLib.Proxies.Groups;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataSharedLib.Globalization;
using SWConfigDataSharedLib.Security;
using SWConfigDataUpdateLib.UpdateDACFx;
using System;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ServiceProcess;
using System.Security.Principal;
using SWConfigDataSharedLib;
using SWConfigDataClientLib.Proxies.AccessProfiles;
using ConfigurationTasks.Properties;

namespace ConfigurationTasks
{
    //--------------------------------------------------------------------------
    // corresponds to [UsersGroupsConfigTask]...
    //--------------------------------------------------------------------------
    [ConfigurationTaskAttribute]
    public class UsersGroupsConfigTask : IpPbxBaseConfigurationTask
    {

        #region Internal Strings

        /// <summary>
        /// The internal names below act as lookup keys. Users are found by short name through
        /// ExecuteInternalNameFilter, and groups by InternalName, so changing a value makes later
        /// runs miss entries created earlier and add second copies.
        /// </summary>
        private const string UserOperatorInternalName = "operator";
        private const string GroupEveryoneInternalName = "everyone";
        private const string GroupSalesInternalName = "sales";
        private const string GroupSupportInternalName = "support";
        /// <summary>
        /// The container admin's short name. CreateContainerAdminUser looks it up to decide whether
        /// the account already exists.
        /// </summary>
        private const string ContainerAdminInternalName = "cadmin";
        /// <summary>
        /// Display and login name used when the ContainerAdminUserName parameter is missing or
        /// blank.
        /// </summary>
        private const string ContainerAdminDefaultName = "Admin";
        /// <summary>
        /// Used both as the display name and as the login of the generic service user.
        /// CreateUpdateGenericServiceUser finds an existing account by this name.
        /// </summary>
        private const string GenericServiceDefaultName = "VelvodexInternalServiceUser";
        /// <summary>
        /// Fallback credential, used only when the ContainerAdminUserPassword parameter is absent,
        /// not a string, or whitespace.
        /// </summary>
        private const string ContainerAdminDefaultPassword = "123456";

        private string ContainerAdminUserName
        {
            get
            {
                // Stays empty when the parameter is missing. The "as string" cast turns a value of
                // any other type into null, and both cases fall through to the default name.
                string userName = String.Empty;                
                if (IsParameterPresent("ContainerAdminUserName", true))
                {
                    userName = Parameters["ContainerAdminUserName"] as string;
                }
                if (!String.IsNullOrWhiteSpace(userName)) return userName;
                return ContainerAdminDefaultName;
            }
        }
        private string ContainerAdminUserPassword
        {
            get
            {
                // Same fallback pattern as the user name: a missing, non-string or whitespace-only
                // parameter yields the default password.
                string password = string.Empty;                
                if (IsParameterPresent("ContainerAdminUserPassword", true))
                {
                    password = Parameters["ContainerAdminUserPassword"] as string;
                }
                if (!String.IsNullOrWhiteSpace(password)) return password;
                return ContainerAdminDefaultPassword;
            }
        }

        private bool IsContainerInstallation
        {
            get
            {
                // The comparison is exact and case-sensitive. A value of "True", or a boolean
                // whose ToString gives "True", counts as not a container installation.
                return IsParameterPresent("ContainerInstallation", true)
                && Parameters["ContainerInstallation"].ToString() == "true";
            }
        }

        private bool IsCreateOperatorUserTrue
        {
            get
            {
                // A missing parameter means yes, so the operator is created unless the task
                // explicitly says otherwise.
                if (!IsParameterPresent("CreateOperatorUser", true))
                {
                    return true; // if parameter is not specified the operator user should be created 
                }
                bool createOperatorUser;
                // Only a parsable false disables creation. "false" or "False" parses to false and
                // the method returns false, while an unparsable value such as "no" makes TryParse
                // fail, so the negation yields true.
                return !bool.TryParse(Parameters["CreateOperatorUser"].ToString(), out createOperatorUser) || createOperatorUser;
            }
        }

        #endregion

        #region IpPbxConfigurationTask overrides

        //----------------------------------------------------------------------
        // check, if "mandatory" parameters are present...
        //----------------------------------------------------------------------
        public override bool ValidateParameter()
        {
            // The checks are combined with the non-short-circuiting &=, so the base check and the
            // server-name check always both run and log, even when the first one already failed.
            var result = true;

            LogMessage(TraceEventType.Information, "start...");

            result &= base.ValidateParameter();

            // IpPbxServerName is the only parameter this task requires itself. DoWork casts it to
            // string to open the connection.
            result &= IsParameterPresent("IpPbxServerName");

            LogMessage(TraceEventType.Information, "done, result={0}", result);

            return result;
        }

        //----------------------------------------------------------------------
        // work to do in domain context (e.g. create users)
        //----------------------------------------------------------------------
        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");
            LibManager libManager = null;

            try
            {
                // In a container installation without a local IpPbxSrv feature, the connection
                // authenticates with the container admin credentials. In every other case, empty
                // credentials are passed.
                if (IsContainerInstallation && !UtilityMethods.IsFeatureInstalled("IpPbxSrv"))
                {
                    libManager = UtilityMethods.GetDefaultLibManager((string)Parameters["IpPbxServerName"],
                        ContainerAdminUserName,
                        ContainerAdminUserPassword);
                }
                else
                {
                    libManager = UtilityMethods.GetDefaultLibManager((string)Parameters["IpPbxServerName"], "", "");
                }
            }
            catch (SBaseException sbaseex)
            {
                // Without a LibManager no later step can run. A connection failure of type
                // SBaseException is logged and ends the task quietly, while any other exception
                // type propagates to the caller.
                LogException(TraceEventType.Error, sbaseex, "Connection to ConfigDataStore failed");
                return;
            }


            // The everyone group must exist before CreateContainerAdminUser runs. That method,
            // CreateOperatorUser and CreateAdministratorUser each look the group up, and they only
            // log a warning if it is missing.
            if (UtilityMethods.IsFeatureInstalled("IpPbxSrv"))
            {
                //anlegen generische gruppen
                CreateGroup(libManager, Resources.GroupEveryoneName, GroupEveryoneInternalName, Resources.GroupEveryoneDescription, true, true);

                //create container admin user
                if (IsContainerInstallation)
                {
                    CreateContainerAdminUser(libManager);
                }
            }

            // When AutoAttendant is installed but IpPbxSrv is not, the everyone group is not
            // created here. The operator user is then created without a group membership.
            if (UtilityMethods.IsFeatureInstalled("AutoAttendant"))
            {
                //create configuration user
                if (IsCreateOperatorUserTrue)
                {
                    CreateOperatorUser(libManager);
                }

                CreateAutoAttendantGroups(libManager);
            }

            if (UtilityMethods.IsFeatureInstalled("IpPbxSrv"))
            {
                // The administrator account is handled only when a non-empty login is supplied.
                // The UPN login parameter is passed along, but CreateAdministratorUser does not
                // read it. IsPowerCloudMode decides whether a missing admin profile is created on
                // demand.
                if (IsParameterPresent("AdministratorAccountLogin")
                    && !string.IsNullOrEmpty((string)Parameters["AdministratorAccountLogin"]))
                {
                    // create/update administrator user (includes validation before actual creation)
                    CreateAdministratorUser(
                        libManager,
                        (string)Parameters["AdministratorAccountLogin"],
                        (string)Parameters["AdministratorAccountUPNLogin"],
                        (string)Parameters["AdministratorAccountPassword"],
                        (string)Parameters["AdministratorAccountProfile"],
                        IsPowerCloudMode);
                }

                // create generic service user
                CreateUpdateGenericServiceUser(
                    libManager,
                    GenericServiceDefaultName,
                    GenericServiceDefaultName);
            }

            LogMessage(TraceEventType.Information, "finished");
        }

        /// <summary>
        /// Creates the container system administrator once. If the user is found by its short name,
        /// the method leaves it unchanged. Otherwise the user is built with the IpPbxAdministrator
        /// admin profile, its credentials are stored, and it is appended to the everyone group.
        /// SBaseException failures are logged and rethrown.
        /// </summary>
        private void CreateContainerAdminUser(LibManager libManager)
        {
            LogMessage(TraceEventType.Information, "Creating container admin user...");
            try
            {
                var userEnum = libManager.GetUserEnum();
                LogMessage(TraceEventType.Verbose, "Searching for container admin user...");
                userEnum.ExecuteInternalNameFilter(ContainerAdminInternalName, new OrderByList());
                // An existing container admin keeps its current name and password. The parameters
                // are applied only on first creation.
                if (userEnum.MoveFirst())
                {
                    LogMessage(TraceEventType.Information, "Container admin user already exists.");
                    return;
                }
                LogMessage(TraceEventType.Verbose, "Searching for system admin profile entry...");
                // First throws InvalidOperationException when no profile named IpPbxAdministrator
                // exists. The SBaseException handler below does not catch that exception type.
                var adminProfileEntry = libManager.GetAdminFacade().GetAdminProfilesView().CreateSortableFilterCollection()
                        .First<AdminProfileEntry>(profile => profile.Name.Equals("IpPbxAdministrator"));
                LogMessage(TraceEventType.Verbose, "System admin profile found. Id: '{0}' / Name: '{1}'",
                    adminProfileEntry.AdminProfileID,
                    adminProfileEntry.Name);
                LogMessage(TraceEventType.Verbose, "Getting global config items...");
                var globalConfig = libManager.GetGlobalConfigItems();
                LogMessage(TraceEventType.Verbose, "Creating user entry...");
                var userEntry = new UserEntry();
                userEntry.Name = ContainerAdminUserName;
                userEntry.Comment = "Container System Administrator";
                userEntry.ShortName = ContainerAdminInternalName;
                userEntry.Locked = false;
                userEntry.SIPLoginAllowed = false;
                userEntry.WindowsLoginAllowed = false;
                userEntry.IpPbxLoginAllowed = true;
                userEntry.AdminProfileID = adminProfileEntry.AdminProfileID;
                // Reads the access profile id from global configuration under
                // Setup/AccessProfile/NoCallsId, with 1 as the fallback value.
                userEntry.ProfileID = globalConfig.ReadGlobalConfigIntItem("Setup", "AccessProfile", "NoCallsId", 1);
                userEntry.LocationID = globalConfig.DefautLocationID;
                userEntry.FeatureProfileID = globalConfig.DefaultEmptyFeatureProfileID;
                LogMessage(TraceEventType.Verbose, "Saving container admin user...");
                userEnum.PrimaryCollection.Add(userEntry);
                userEnum.Update();
                // The internal-name filter returned no rows, so after Update the saved entry is
                // the only item in the collection. Index 0 therefore holds the stored user,
                // including the UserID that the next line needs.
                userEntry = userEnum.PrimaryCollection[0]; // refetch with due id
                // Credentials are set separately after Update because they need the UserID
                // assigned by the store.
                userEnum.SetUserCredentials(userEntry.UserID, ContainerAdminUserName, ContainerAdminUserPassword, false);

                //Add container admin user to everyone group
                LogMessage(TraceEventType.Verbose, "Add container admin user to everyone group");
                var groupEnum = libManager.GetGroupEnum();
                groupEnum.ExceuteEveryoneGroupFilter(true, new OrderByList());

                if (groupEnum.MoveFirst())
                {
                    var membership = groupEnum.GetCurrentObject().MembershipEntryCollection;

                    // Starting from -1 gives an empty group position 0. With existing positions 0,
                    // 1 and 4, the maximum is 4 and the new member gets position 5.
                    int position = -1;
                    foreach (MembershipEntry item in membership)
                    {
                        position = Math.Max(position, item.Position);
                    }

                    var newMembership = new MembershipEntry();
                    newMembership.UserID = userEntry.UserID;
                    newMembership.Position = position + 1;
                    LogMessage(TraceEventType.Information, "Add container admin user ID={0} to everyone group",
                        userEntry.UserID);
                    membership.Add(newMembership);
                    // Saves the membership change. Without this call, the entry added to the
                    // collection is not written back.
                    groupEnum.Update();
                }
                else
                {
                    LogMessage(TraceEventType.Warning, "Everyone group not found");
                }
            }
            catch (SBaseException sbaseex)
            {
                LogException(TraceEventType.Error, sbaseex, "Creation of container admin user failed.");
                throw;
            }
        }

        //----------------------------------------------------------------------
        // special groups for (AA, CC,...) software components...
        //----------------------------------------------------------------------
        private void CreateAutoAttendantGroups(LibManager libManager)
        {
            // Both groups are created with the everyone and status-signaling flags off.
            // CreateGroup skips any group whose internal name already exists.
            CreateGroup(libManager, Resources.GroupSalesName, GroupSalesInternalName, Resources.GroupSalesDescription, false, false);
            CreateGroup(libManager, Resources.GroupSupportName, GroupSupportInternalName, Resources.GroupSupportDescription, false, false);
        }

        //----------------------------------------------------------------------
        // AA-configuration user...
        //----------------------------------------------------------------------
        private void CreateOperatorUser(LibManager libManager)
        {
            // Creates the operator user if no user has its short name. The user gets
            // internal-calls access, login disabled and password policy off. For both a new and an
            // existing operator, the voicemail file is filled in when it is empty. SBaseException
            // failures are logged and rethrown.
            try
            {
                var userEnum = libManager.GetUserEnum();

                LogMessage(TraceEventType.Verbose, "Search for operator user");
                userEnum.ExecuteInternalNameFilter(UserOperatorInternalName, new OrderByList());

                UserEntry userEntry;
                if (userEnum.MoveFirst())
                {
                    userEntry = userEnum.GetCurrentObject();
                    LogMessage(TraceEventType.Verbose, "Ooperator already exists.");
                }
                else
                {
                    var globalConfig = libManager.GetGlobalConfigItems();

                    var internalCallsProfileId = globalConfig.ReadGlobalConfigIntItem("Setup", "AccessProfile", "InternalCallsId", 1);
                    // GetDeactivatedFeatureProfileId returning 0 (default of int) is treated as
                    // not found, and the global default feature profile is used instead.
                    var deactivatedProfileId = libManager.GetFeatureProfileEnum().GetDeactivatedFeatureProfileId();

                    userEntry = new UserEntry
                    {
                        Comment = Resources.UserOperatorDescription,
                        LocationID = globalConfig.DefautLocationID,
                        Name = Resources.UserOperatorName,
                        ProfileID = internalCallsProfileId,
                        ShortName = UserOperatorInternalName,
                        SIPLoginAllowed = false,
                        AdminProfileID = globalConfig.DefaultAdminProfileID,
                        FeatureProfileID = deactivatedProfileId != default(int)
                            ? deactivatedProfileId
                            : globalConfig.DefaultFeatureProfileID,
                        WindowsLoginAllowed = false,
                        IpPbxLoginAllowed = false,
                        PasswordPolicyEnabled = PasswordPolicyEnabled.PasswordPolicyDisabled,
                    };

                    LogMessage(TraceEventType.Information, "Create operator user with name '{0}'", userEntry.Name);
                    userEnum.PrimaryCollection.Add(userEntry);
                    userEnum.Update();

                    //empty password hash
                    globalConfig.WriteGlobalConfigItem("Setup", "FileStoreHash", "UserDefaultOperatorSystem", string.Empty);

                    //Add user to everyone group
                    LogMessage(TraceEventType.Verbose, "Add operator user to everyone group");
                    var groupEnum = libManager.GetGroupEnum();
                    groupEnum.ExceuteEveryoneGroupFilter(true, new OrderByList());

                    if (groupEnum.MoveFirst())
                    {
                        var membership = groupEnum.GetCurrentObject().MembershipEntryCollection;
                        // Prepend(-1) gives Max an element even when the group has no members, so
                        // an empty group yields position 0 instead of Max throwing on an empty
                        // sequence. With positions 2 and 3, the result is 3 and the new member
                        // gets 4.
                        var position = membership.Cast<MembershipEntry>()
                            .Select(entry => entry.Position)
                            .Prepend<int>(-1)
                            .Max();
                        var newMembership = new MembershipEntry();
                        newMembership.UserID = userEntry.UserID;
                        newMembership.Position = position + 1;
                        LogMessage(TraceEventType.Information, "Add operator user ID={0} to everyone group", userEntry.UserID);
                        membership.Add(newMembership);
                        groupEnum.Update();
                    }
                    else
                    {
                        LogMessage(TraceEventType.Warning, "Everyone group not found");
                    }
                }

                //read VoiceMailFile to check if value is already set
                if(userEntry.IsVoiceMailFileNull || String.IsNullOrEmpty(userEntry.VoiceMailFile))
                {
                    // read empty announcemment from GlobalConfig
                    var globalConfigEntry = libManager.GetGlobalConfigEntry();
                    // Runs for an existing operator as well, so an operator created without a
                    // voicemail file gets the global default on the next run. A file that is
                    // already set is never overwritten.
                    userEntry.VoiceMailFile = globalConfigEntry.DefaultVoiceMailFile;
                    LogMessage(TraceEventType.Verbose, "set operator voicemail announcement to '{0}'.", userEntry.VoiceMailFile);
                    userEntry.Update(true);
                }
                
            }
            catch (SBaseException sbaseex)
            {
                LogException(TraceEventType.Error, sbaseex, "Creation of user 'operator' failed.");
                throw;
            }
        }

        // Validation the username
        private bool ValidateCharacters(string name, bool isUsername)
        {
            // Returns true when none of the forbidden characters appear. User names may not
            // contain \ / : * ? " < > | @, and logins may additionally not contain !.
            return name.IndexOfAny((isUsername ? "\\/:*?\"<>|@" : "\\/:*?\"<>|@!").ToCharArray()) == -1;
        }

        // Check if username exists
        private bool UsernameExists(UserEnum userEnum, string name)
        {
            try
            {
                this.LogMessage(TraceEventType.Verbose, "Search for user name '{0}'", name);
                // Running the filter repositions userEnum, so after this call the current object
                // is the first user with that name, if any.
                userEnum.ExecuteNameFilter(name, new OrderByList());
                return userEnum.MoveFirst();
            }
            catch (Exception ex)
            {
                this.LogException(TraceEventType.Error, ex, "Search for user name '{0}' failed.", name);
                throw;
            }
        }

        // Check if shortname exists
        private bool ShortnameExists(UserEnum userEnum, string shortname)
        {
            try
            {
                this.LogMessage(TraceEventType.Verbose, "Search for shortname '{0}'", shortname);
                // The same repositioning applies here. Callers that read GetCurrentObject
                // afterwards see the first user with this short name.
                userEnum.ExecuteInternalNameFilter(shortname, new OrderByList());
                return userEnum.MoveFirst();
            }
            catch (Exception ex)
            {
                this.LogException(TraceEventType.Error, ex, "Search for shortname '{0}' failed", shortname);
                throw;
            }
        }

        // Check if username is valid
        private bool IsUsernameValid(string username, UserEnum userEnum, string shortName)
        {
            // Blank names and names with forbidden characters are rejected before any store
            // lookup.
            if (String.IsNullOrWhiteSpace(username) || !ValidateCharacters(username, isUsername: true))
            {
                LogMessage(TraceEventType.Error, "User name is not valid. Please follow the requirements in the 'unattended.xml' file.");
                return false;
            }

            // An existing name is accepted only when it already belongs to the account with the
            // given short name. ShortnameExists re-runs the filter on the same userEnum, so
            // GetCurrentObject then refers to that account. For example, name "Admin" held by the
            // "admin" short-name user passes, while "Admin" held by another user fails.
            if (UsernameExists(userEnum, username))
            {
                if (!ShortnameExists(userEnum, shortName) || userEnum.GetCurrentObject().Name != username)
                {
                    LogMessage(TraceEventType.Information, "User name already exists.");
                    return false;
                }
            }
            return true;
        }

        // Check if login is valid
        private bool IsLoginValid(string login, LibManager libMgr, string shortName)
        {
            var emailValidator = new EmailAddressAttribute();
            if (String.IsNullOrWhiteSpace(login)
                || !ValidateCharacters(login, isUsername: false)
                || !emailValidator.IsValid($"{login}@domain.com"))
            {
                LogMessage(TraceEventType.Error, "Login name is not valid. Please follow the requirements in the 'unattended.xml' file.");
                return false;
            }
            // A return value of 0 is treated as no user with this login. Any other id triggers the
            // ownership check below, which has the same shape as the one for user names but
            // compares Login.
            int userId = libMgr.GetAdminFacade().GetUserIdByLogin(login);
            var userEnum = libMgr.GetUserEnum();

            if (userId != 0)
            {
                if (!ShortnameExists(userEnum, shortName) || userEnum.GetCurrentObject().Login != login)
                {
                    LogMessage(TraceEventType.Error, "Login name already exists.");
                    return false;
                }
            }
            return true;
        }

        // Check if password is valid
        private bool IsPasswordValid(string password)
        {
            // Three checks in order: not blank, minimum length per PasswordPolicy, and the
            // PasswordPolicy rules themselves. Any failure is logged once with the same message.
            if (String.IsNullOrWhiteSpace(password)
                || !PasswordPolicy.HasMinimumLength(password)
                || !PasswordPolicy.IsValid(password))
            {
                LogMessage(TraceEventType.Error, "Password is not valid. Please follow the requirements in the 'unattended.xml' file.");
                return false;
            }
            return true;
        }


        // Complete validation
        private bool Validation(LibManager libManager, string name, string login, string password, string shortName)
        {
            // In PowerCloud mode all name, login and password checks are skipped, so invalid or
            // duplicate values reach the store directly.
            if (IsPowerCloudMode)
            {
                return true;
            }
           

            var userEnum = libManager.GetUserEnum();

            // The || chain stops at the first failing check. A bad user name therefore skips the
            // login lookup and the password check, and only that failure is logged before the
            // summary.
            if (!IsUsernameValid(name, userEnum, shortName) ||
                !IsLoginValid(login, libManager, shortName) ||
                !IsPasswordValid(password))
            {
                LogMessage(TraceEventType.Error, "Validation failed!");
                return false;
            }

            return true;
        }


        // Overloaded Validation method
        private bool Validation(LibManager libManager, string name, string login, string shortName)
        {
            // Same rules as the password overload, used for accounts whose credentials are not set
            // by this task.
            if (IsPowerCloudMode)
            {
                return true;
            }

            var userEnum = libManager.GetUserEnum();

            if (!IsUsernameValid(name, userEnum, shortName) || !IsLoginValid(login, libManager, shortName))
            {
                LogMessage(TraceEventType.Error, "Validation failed!");
                return false;
            }

            return true;
        }


        // Update user, if account already exists
        private void UpdateUser(UserEnum userEnum, string username, string login, string password)
        {
            // Relies on userEnum still being positioned on the account found by ShortnameExists. A
            // filter run in between would change which user is updated.
            var user = userEnum.GetCurrentObject();
            user.Name = username;
            user.Login = login;
            // The name and login are saved first. The credentials are then written for that user's
            // id, which the UserID cast supplies.
            userEnum.Update();
            userEnum.SetUserCredentials((int)user.UserID, login, password, false);
        }

        //----------------------------------------------------------------------
        // create or update first admin account for tenant container
        // param name: client facing name of admin account
        // param login: client facing login of the account (at least in classic onpremises its an email syntax login with default domain)
        // param password: initial password of the account
        // param profileName: admin profile name of the internal admin profile list
        //----------------------------------------------------------------------
        private void CreateAdministratorUser(LibManager libManager, string name, string login, string password,string profileName, bool ensureAdminProfile)
        {
            // Creates or updates the account with short name "admin". Invalid input makes the
            // method return without changes. An existing account has its name, login and password
            // replaced. A new account gets resolved admin, access and feature profiles, its
            // credentials, and a place in the everyone group.
            try
            {
                bool isUpdated = false;
                var userEnum = libManager.GetUserEnum();
                const string shortName = "admin";

                try
                {
                    if (!Validation(libManager, name, login, password, shortName))
                    {
                        // Validation failures are only logged, so setup continues without an
                        // administrator account.
                        return; // if validation fails simply return gracefully
                    }


                    isUpdated = ShortnameExists(userEnum, shortName);
                }
                catch (SBaseException sbaseex)
                {
                    // An SBaseException from validation or the short-name lookup is logged as a
                    // warning and leaves isUpdated false, so the create branch below runs.
                    LogException(TraceEventType.Warning, sbaseex, "Administrator user not found");
                }

                if (isUpdated)
                {
                    UpdateUser(userEnum, name, login, password);
                    LogMessage(TraceEventType.Verbose,
                        "Administrator already exists and was updated.");
                }
                else
                {
                    var globalConfig = libManager.GetGlobalConfigItems();
                    var profiles = libManager.GetAdminFacade().GetAdminProfilesView().Cast<AdminProfileEntry>().ToList();
                    // Matches the requested profile by its internal Name exactly first, then by
                    // DisplayName ignoring case. For example, "helpdesk" matches a profile whose
                    // DisplayName is "HelpDesk".
                    var adminProfileEntry = profiles.FirstOrDefault(x => x.Name.Equals(profileName))
                                            ?? profiles.FirstOrDefault(x => x.DisplayName.Equals(profileName, StringComparison.OrdinalIgnoreCase));
                    // Only when ensureAdminProfile is set (IsPowerCloudMode from DoWork) is a
                    // missing profile created. Otherwise the global default admin profile id is
                    // used below.
                    if(adminProfileEntry == null && ensureAdminProfile)
                    {
                        // we expect the profile to be created in early migration and not to be present if new environment
                        adminProfileEntry = EnsureAdminProfileExists(libManager, profileName);
                    }
                    var accessProfileEnum = libManager.GetAccessProfileEnum();
                    accessProfileEnum.ExecuteAllFilter(new OrderByList());
                    // Looks for the access profile whose name equals the localized default-entry
                    // string, so the match depends on the localization in effect.
                    var defaultAccessProfileEntry = accessProfileEnum.PrimaryCollection.Cast<AccessProfileEntry>()
                                                .ToList()
                                             .FirstOrDefault(x => x.Name.Equals(SResourceManager.Localize(SStringResources.AccessProfileDefaultEntry)));
                    // The deactivated feature profile is found by the display text "Deactivated"
                    // in the FeatureProfile value list. If no item has that text, the empty
                    // default feature profile is used.
                    var deactivatedFeatureProfile = userEnum.getValueLists(ValueLists.FeatureProfile)[ValueLists.FeatureProfile.ToString()].Values
                                             .Select(x => new { FeatrueProfileID = x.KeyInt, DisplayName = x.Text, Description = x.Description })
                                             .ToList()
                                             .FirstOrDefault(x => x.DisplayName == "Deactivated");

                    var userEntry = new UserEntry
                    {
                        Comment = Resources.UserOperatorDescription,
                        LocationID = globalConfig.DefautLocationID,
                        Name = name,
                        Login = login,
                        // for new set up we don't need an-existing (deprecated) InternalCallsProfile associated --> use default for compatibility if its existent
                        ProfileID = defaultAccessProfileEntry != null ? defaultAccessProfileEntry.ProfileID : globalConfig.ReadGlobalConfigIntItem("Setup", "AccessProfile", "InternalCallsId", 1),
                        ShortName = shortName,
                        SIPLoginAllowed = false,
                        AdminProfileID = adminProfileEntry != null ? adminProfileEntry.AdminProfileID : globalConfig.DefaultAdminProfileID,
                        FeatureProfileID = deactivatedFeatureProfile != null ? deactivatedFeatureProfile.FeatrueProfileID : globalConfig.DefaultEmptyFeatureProfileID,
                        WindowsLoginAllowed = false,
                        IpPbxLoginAllowed = true,
                        PasswordPolicyEnabled = PasswordPolicyEnabled.PasswordPolicyDisabled,
                    };

                    LogMessage(TraceEventType.Information, "Create administrator user with name '{0}' with admin profile: '{1}'", userEntry.Name, adminProfileEntry!=null ? adminProfileEntry.DisplayName : "DefaultAdminProfile");
                    userEnum.PrimaryCollection.Add(userEntry);
                    userEnum.Update();

                    // After Update, the new user is located again by name in the local collection
                    // to obtain its stored UserID. If the entry is missing, the method stops
                    // before setting credentials or adding a membership.
                    if (!userEnum.PrimaryCollection.ContainsEntryInLocalCollectionByName(name))
                    {
                        LogMessage(TraceEventType.Warning, "created user with name '{0} not found!'", name);

                        return;
                    }

                    userEntry = userEnum.PrimaryCollection.GetEntryFromLocalCollectionByName(name);
                    // update user to set password -> unfortunately its not within AddUser call
                    userEnum.SetUserCredentials((int)userEntry.UserID, login, password, false);

                    //Add admin user to everyone group
                    LogMessage(TraceEventType.Verbose, "Add administrator user to everyone group");
                    var groupEnum = libManager.GetGroupEnum();
                    groupEnum.ExceuteEveryoneGroupFilter(true, new OrderByList());

                    if (groupEnum.MoveFirst())
                    {
                        var membership = groupEnum.GetCurrentObject().MembershipEntryCollection;
                        // Uses the same position rule as for the operator: one past the highest
                        // existing position, or 0 for an empty everyone group.
                        var position = membership.Cast<MembershipEntry>()
                            .Select(entry => entry.Position)
                            .Prepend<int>(-1)
                            .Max();

                        var newMembership = new MembershipEntry();
                        newMembership.UserID = userEntry.UserID;
                        newMembership.Position = position + 1;
                        LogMessage(TraceEventType.Information, "Add administrator user ID={0} to everyone group", userEntry.UserID);
                        membership.Add(newMembership);
                        groupEnum.Update();
                    }
                    else
                    {
                        LogMessage(TraceEventType.Warning, "Everyone group not found");
                    }
                }
            }
            catch (SBaseException sbaseex)
            {
                LogException(TraceEventType.Error, sbaseex, "Creation of user 'operator' failed.");
                throw;
            }
        }

        /// <summary>
        /// Creates the named admin profile through a Setup instance bound to the loopback address,
        /// then reads the profile list again to fetch the new entry. Returns null when an
        /// SBaseException occurs or the profile is still not found by exact Name, and callers then
        /// fall back to the default admin profile.
        /// </summary>
        private AdminProfileEntry EnsureAdminProfileExists(LibManager libManager, string profileName)
        {
            AdminProfileEntry adminProfileEntry = null;
            try
            {
                LogMessage(TraceEventType.Information, "Admin profile {0} not found. Creating temporary profile.", profileName);
                Setup dacfxsetup = new Setup("127.0.0.1");
                dacfxsetup.EnsureAdminProfile(profileName);

                adminProfileEntry = libManager.GetAdminFacade().GetAdminProfilesView().Cast<AdminProfileEntry>()
                .ToList()
                .FirstOrDefault(x => x.Name.Equals(profileName)); 

            }
            catch (SBaseException sbaseex)
            {
                LogException(TraceEventType.Error, sbaseex, "Connection to ConfigDataStore failed");
            }
            return adminProfileEntry;
        }

        // Create or update generic service user
        private void CreateUpdateGenericServiceUser(LibManager libManager, string name, string login)
        {
            // Creates or updates the generic service user, found by name. The account gets the
            // IpPbxServer admin profile, Windows login only, and the NT account of the IpPbxSrv
            // service. Without the IpPbxServer admin profile, the method logs an error and does
            // nothing.
            const string shortName = "genSrv";
            
            try
            {
                bool isUpdated = false;
                var userEnum = libManager.GetUserEnum();
                // Validation uses the short name "genSrv" for the ownership checks, so an existing
                // user with the same name or login passes only if it has this short name.
                if (!Validation(libManager, name, login, shortName))
                {
                    return; // if validation fails simply return gracefully
                }
                try
                {
                    userEnum.ExecuteNameFilter(name, new OrderByList());
                    // The name filter positions userEnum on the existing service user, which the
                    // update branch reads after MoveFirst. Any match counts as existing.
                    isUpdated = userEnum.Count() > 0;
                }
                catch (SBaseException sbaseex)
                {
                    LogException(TraceEventType.Warning, sbaseex, "Administrator user not found");
                }

                var globalConfig = libManager.GetGlobalConfigItems();
                var adminProfileEntry = libManager
                    .GetAdminFacade()
                    .GetAdminProfilesView()
                    .Cast<AdminProfileEntry>()
                    .ToList()
                    .FirstOrDefault(x => x.Name.Equals("IpPbxServer"));
                if(adminProfileEntry == null)
                {
                    LogMessage(TraceEventType.Error, "AdminProfile 'IpPbxServer' not found.");
                    return;
                }
                var accessProfileEnum = libManager.GetAccessProfileEnum();
                accessProfileEnum.ExecuteAllFilter(new OrderByList());
                var defaultAccessProfileEntry = accessProfileEnum.PrimaryCollection.Cast<AccessProfileEntry>()
                                                .ToList()
                                             .FirstOrDefault(x => x.Name.Equals(SResourceManager.Localize(SStringResources.AccessProfileDefaultEntry)));
                var deactivatedFeatureProfile = userEnum.getValueLists(ValueLists.FeatureProfile)[ValueLists.FeatureProfile.ToString()].Values
                                         .Select(x => new {FeatrueProfileID = x.KeyInt, DisplayName = x.Text, Description = x.Description})
                                         .ToList()
                                         .FirstOrDefault(x=> x.DisplayName== "Deactivated");

                UserEntry userEntry = null;
                if (isUpdated)
                {
                    // MoveFirst returns to the first row of the name filter so the existing entry
                    // is edited in place. The entry is not added again below.
                    userEnum.MoveFirst();
                    userEntry = userEnum.GetCurrentObject();
                }
                else
                {
                    userEntry = new UserEntry();
                }

                userEntry.Comment = "Generic Service User";
                userEntry.LocationID = globalConfig.DefautLocationID;
                userEntry.Name = name;
                userEntry.Login = login;
                // for new set up we don't need an-existing (deprecated) InternalCallsProfile associated --> use default for compatibility if its existent
                userEntry.ProfileID = defaultAccessProfileEntry != null ? defaultAccessProfileEntry.ProfileID : globalConfig.ReadGlobalConfigIntItem("Setup", "AccessProfile", "InternalCallsId", 1);
                userEntry.ShortName = shortName;
                userEntry.SIPLoginAllowed = false;
                userEntry.AdminProfileID = adminProfileEntry.AdminProfileID;
                userEntry.FeatureProfileID = deactivatedFeatureProfile != null ? deactivatedFeatureProfile.FeatrueProfileID : globalConfig.DefaultEmptyFeatureProfileID;
                userEntry.WindowsLoginAllowed = true;
                userEntry.IpPbxLoginAllowed = false;
                userEntry.PasswordPolicyEnabled = PasswordPolicyEnabled.PasswordPolicyDisabled;

                //generic service user needs NTAccount set, because IPPBX service now logs on with this account instead of LocalSystem
                using (var account = new UserNTAccountEntry())
                using (ServiceController controller = new ServiceController("IpPbxSrv"))
                {
                    // The account reported for the IpPbxSrv service is translated to a
                    // SecurityIdentifier and stored as its SID string. Any NT accounts already on
                    // the user are removed first, so exactly this one remains.
                    account.NTAccount = controller.GetAccount().Translate(typeof(SecurityIdentifier)).ToString();
                    userEntry.UserNTAccountEntryCollection.RemoveAll();
                    userEntry.UserNTAccountEntryCollection.Add(account);
                }

                LogMessage(TraceEventType.Information,
                    "Trying to {0} service user with name '{1}' with admin profile '{2}'",
                    isUpdated ? "update" : "create",
                    userEntry.Name,
                    adminProfileEntry.DisplayName);

                // Only a new entry is added to the collection. For an existing user, Update writes
                // back the fields changed on the current object.
                if(!isUpdated)
                {
                    userEnum.PrimaryCollection.Add(userEntry);
                }
                userEnum.Update();

                // A user missing from the local collection after Update is reported and the method
                // returns. For a found user, the entry is read back only to log the result.
                if (!userEnum.PrimaryCollection.ContainsEntryInLocalCollectionByName(name))
                {
                    LogMessage(TraceEventType.Warning, "created user with name '{0} not found!'", name);

                    return;
                }

                userEntry = userEnum.PrimaryCollection.GetEntryFromLocalCollectionByName(name);

                LogMessage(TraceEventType.Information,
                    "Service user with name '{0}' with admin profile '{1}': {2}",
                    userEntry.Name,
                    adminProfileEntry.DisplayName,
                    isUpdated ? "updated" : "created" );
            }
            catch (SBaseException sbaseex)
            {
                LogException(TraceEventType.Error, sbaseex, "Create/update of user '" + name + "' failed.");
                throw;
            }
        }

        //----------------------------------------------------------------------
        // create a generic group...
        //----------------------------------------------------------------------
        private void CreateGroup(LibManager libManager, string groupName, string groupInternalName, string groupDescription, bool everyoneGroup, bool enableStatusSignaling)
        {
            // Adds a group unless one already exists. The everyone group is found by its flag
            // rather than by internal name. Failures while adding the group or enabling signaling
            // are logged as warnings and not rethrown. The group enumerator is always cleared and
            // released.
            var groupEnum = libManager.GetGroupEnum();

            try
            {
                bool isUpdated = false;
                try
                {
                    LogMessage(TraceEventType.Verbose, "Search group '{0}'", groupName);
                    // The everyone group is identified by the IsEveryoneGroup flag, so an existing
                    // everyone group with a different internal name still counts as present.
                    if(groupInternalName == GroupEveryoneInternalName)
                    {
                        groupEnum.ExceuteEveryoneGroupFilter(true, new OrderByList());
                    }
                    else
                    {
                        groupEnum.ExceuteInternalNameFilter(groupInternalName, new OrderByList());
                    }
                    isUpdated = groupEnum.MoveFirst();
                }
                catch (SBaseException sbaseex)
                {
                    LogException(TraceEventType.Warning, sbaseex, "Group '{0}' not found", groupName);
                }

                // An existing group is left as it is: name, description and status signaling are
                // not changed.
                if (isUpdated)
                {
                    return;
                }

                var groupEntry = new GroupEntry()
                {
                    Comment = groupDescription,
                    InternalName = groupInternalName,
                    IsEveryoneGroup = everyoneGroup,
                    Name = groupName
                };

                LogMessage(TraceEventType.Information, "Create group with name '{0}'", groupEntry.Name);
                try
                {
                    groupEnum.PrimaryCollection.Add(groupEntry);
                    groupEnum.Update();
                    // Signaling is enabled by a name lookup in EnableGroupStatusSignaling, so it
                    // runs only after Update has stored the group.
                    if (enableStatusSignaling)
                    {
                        EnableGroupStatusSignaling(libManager, groupName);
                    }
                }
                catch (Exception exCreate)
                {
                    // Catching every exception type here also absorbs the SBaseException rethrown
                    // by EnableGroupStatusSignaling. A group can therefore end up created without
                    // signaling while setup carries on.
                    LogException(TraceEventType.Warning, exCreate, "Group '{0}' could not be created: {1}", groupName, exCreate.Message);
                }
            }
            catch (SBaseException sbaseex)
            {
                LogException(TraceEventType.Error, sbaseex, "Creation of group '{0}' failed.", groupName);
                throw;
            }
            finally
            {
                // FreeForReuse could be called here because we did not do any version validation in ValidateParameter
                groupEnum.Clear();
                // Clear runs before FreeForReuse, so the enumerator is released without the rows
                // loaded by the filters above.
                groupEnum.FreeForReuse();
            }
        }

        //----------------------------------------------------------------------
        // enable local status signaling for group
        //----------------------------------------------------------------------
        private void EnableGroupStatusSignaling(LibManager libManager, string groupName)
        {
            // Adds a Local signal relation from the group to itself on the local site, unless the
            // group already has a Local relation. The lookup is by display name and must match
            // exactly one group. Errors are thrown as SBaseException and logged. Both the facade
            // and the enumerator are released in finally.
            LogMessage(TraceEventType.Verbose, "Trying to enable mutual status signaling for group '{0}'", groupName);
            var adminFacadeWrite = libManager.GetAdminFacade();
            var groupEnum = libManager.GetGroupEnum();
            try
            {
                // Per the thrown message, % acts as a wildcard in the name filter, so such a name
                // could match other groups and is refused before the lookup.
                if (groupName.Contains('%'))
                {
                    throw new SBaseException(string.Format("Method cannot be called with wildcard parameter %. Invalid group name: '{0}'.", groupName));
                }
                groupEnum.ExecuteNameFilter(groupName, new OrderByList());
                if (groupEnum.PrimaryCollection == null || groupEnum.PrimaryCollection.Count == 0)
                {
                    throw new SBaseException(string.Format("Group '{0}' could not be found.", groupName));
                }
                // With several groups of the same name, it cannot be known which one was just
                // created, so the method refuses to pick one.
                if (groupEnum.PrimaryCollection.Count > 1)
                {
                    throw new SBaseException(string.Format("Ambiguous result. Multiple groups with the name '{0}' found.", groupName));
                }
                var groupEntry = groupEnum.PrimaryCollection[0];
                var signalRelations = groupEntry.GetSignalRelations();
                foreach (SignalRelationEntry signalRelation in signalRelations)
                {
                    // Any Local relation already present counts as enabled, even one pointing to a
                    // different group or site.
                    if (signalRelation.Type == SignalType.Local)
                    {
                        LogMessage(TraceEventType.Information, "Mutual status signaling is already enabled for group '{0}'", groupName);
                        return;
                    }
                }

                // -1 marks that no local site was found among the connected sites. The first site
                // flagged as local supplies the id.
                var siteId = -1;
                foreach (ConnectedSiteEntry connectedSite in adminFacadeWrite.GetConnectedSites())
                {
                    if (connectedSite.IsLocalSite)
                    {
                        siteId = connectedSite.ConnectedIpPbxID;
                        break;
                    }
                }

                if (siteId == -1)
                {
                    throw new SBaseException("Could not get local site id via AdminFacade.");
                }
                var newRelation = new SignalRelationEntry();
                newRelation.Type = SignalType.Local;
                newRelation.GroupId = groupEntry.GroupID;
                // The group and the target group are the same, and so are the source and target
                // sites, which makes the signaling mutual among the group's own members on the
                // local site.
                newRelation.SignalToGroupId = groupEntry.GroupID;
                newRelation.SignalToSiteId = siteId;
                newRelation.SiteId = siteId;
                signalRelations.Add(newRelation);
                // The extended list is written back as a whole. The Add above changes only the
                // list returned by GetSignalRelations until this call.
                groupEntry.SetSignalRelations(signalRelations);
                LogMessage(TraceEventType.Information, "Mutual status signaling was enabled for group '{0}'", groupName);
            }
            catch (SBaseException sbaseex)
            {
                LogException(TraceEventType.Error, sbaseex, "Mutual status signaling could not be enabled for group '{0}'.", groupName);
                throw;
            }
            finally
            {
                // Runs after both success and failure, so the facade and the enumerator are handed
                // back even when one of the checks above throws.
                adminFacadeWrite.FreeForReuse();
                groupEnum.Clear();
                groupEnum.FreeForReuse();
            }
        }


        #endregion IpPbxConfigurationTask overrides
    }
}
