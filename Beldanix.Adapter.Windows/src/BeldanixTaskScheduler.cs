/*
 * Sets up Windows scheduled tasks that run under local accounts of their own. One method creates
 * or updates the account named after a task type, one puts that account into a local group found
 * by well-known SID, one grants it a user right through the LSA, and two register or delete a
 * daily task in the root folder of Task Scheduler. The UserInfo from the account method carries
 * the MACHINE\name identity and password that task registration needs, and the plain name that the
 * group lookup needs. Each public method runs on the thread pool and turns failures caught in its
 * try into a failed Result; only the logger is shared, and each Task Scheduler call connects anew.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using TaskScheduler;

namespace Beldanix.Adapter.Windows
{
    /// <summary>
    /// Scheduled tasks through the Windows Task Scheduler, each running as a local account of its
    /// own that this class creates, puts into groups and grants user rights.
    /// </summary>
    public class BeldanixTaskScheduler : IBeldanixTaskScheduler
    {
        /// <summary>
        /// Tasks are registered in and deleted from the top folder of the Task Scheduler library,
        /// so the task name alone identifies a task.
        /// </summary>
        private const string RootFolder = "\\";
        /// <summary>
        /// Well-known SIDs of built-in local groups; they are the same on every Windows language,
        /// while the group names are localized.
        /// </summary>
        private const string IisIUsrsSid = "S-1-5-32-568";
        private const string PerformanceLogUsersSid = "S-1-5-32-559";
        private const string AdministratorsSid = "S-1-5-32-544";

        private readonly ILogger logger;

        public BeldanixTaskScheduler(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Registers (or replaces) a task that runs the action daily from its start time, under the
        /// user with the user's password.
        /// </summary>
        public Task<Result> InstallTaskAsync(TaskSchedulerInfo taskSchedulerInfo, UserInfo userInfo, TaskAction taskAction, IProgress<int> progress, CancellationToken cancellationToken)
        {
            // The token is only passed to Task.Run, so it can stop the work before it starts; once
            // running, the install goes on to success or failure.
            return Task.Run(() =>
            {
                this.logger.Verbose("InstallTaskAsync {taskName}", taskSchedulerInfo.TaskName);
                try
                {
                    var service = Connect();
                    // NewTask takes flags that must be zero; the definition lives only in memory
                    // until RegisterTaskDefinition below.
                    var definition = service.NewTask(0);
                    definition.RegistrationInfo.Author = taskSchedulerInfo.TaskAuthor;
                    definition.RegistrationInfo.Description = taskSchedulerInfo.TaskDescription;
                    // HIGHEST runs the action with the account's full administrator token when it
                    // has one; LUA runs it with the limited token.
                    definition.Principal.RunLevel = taskSchedulerInfo.RunElevated ? _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST : _TASK_RUNLEVEL.TASK_RUNLEVEL_LUA;

                    var trigger = (IDailyTrigger)definition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY);
                    // The invariant culture keeps the Gregorian calendar and ':' separators
                    // whatever the thread's culture is. With no offset in the string, the boundary
                    // is local machine time; a start time of 02:30 ends in T02:30:00 and, with an
                    // interval of one day, the task runs at 02:30 every day.
                    trigger.StartBoundary = taskAction.DailyTriggerStartTime.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                    trigger.DaysInterval = 1;

                    var action = (IExecAction)definition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                    action.Path = taskAction.ExecutablePath;
                    action.Arguments = taskAction.Arguments;
                    // The program starts in its own folder, so relative paths it uses resolve next
                    // to the executable.
                    action.WorkingDirectory = Path.GetDirectoryName(taskAction.ExecutablePath);

                    // CREATE_OR_UPDATE replaces a task of the same name instead of failing. The
                    // PASSWORD logon type stores the password with the task so it runs whether or
                    // not the user is logged on; the identity and password come from
                    // GetTaskUserAccountAsync, and such an account also needs the batch logon
                    // right that GrantUserRightsAsync can grant.
                    service.GetFolder(RootFolder).RegisterTaskDefinition(taskSchedulerInfo.TaskName, definition, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE,
                        userInfo.WindowsIdentity, userInfo.Password, _TASK_LOGON_TYPE.TASK_LOGON_PASSWORD, Type.Missing);
                    return Result.Ok();
                }
                catch (Exception ex)
                {
                    this.logger.Error("Installing scheduled task {taskName} failed with: {errorMessage}", taskSchedulerInfo.TaskName, ex.Message);
                    return Result.Fail($"Installing scheduled task {taskSchedulerInfo.TaskName} failed with: {ex.Message}");
                }
            }, cancellationToken);
        }

        /// <summary>
        /// A task that does not exist counts as removed.
        /// </summary>
        public Task<Result> RemoveTaskAsync(string taskName, IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                this.logger.Verbose("RemoveTaskAsync {taskName}", taskName);
                try
                {
                    // DeleteTask reports a missing task as a COM error that .NET maps to
                    // FileNotFoundException, which the next catch treats as success.
                    Connect().GetFolder(RootFolder).DeleteTask(taskName, 0);
                    this.logger.Information("Removed scheduled task {taskName}", taskName);
                }
                catch (FileNotFoundException)
                {
                    this.logger.Verbose("Scheduled task {taskName} does not exist", taskName);
                }
                catch (Exception ex)
                {
                    this.logger.Error("Removing scheduled task {taskName} failed with: {errorMessage}", taskName, ex.Message);
                    return Result.Fail($"Removing scheduled task {taskName} failed with: {ex.Message}");
                }

                return Result.Ok();
            }, cancellationToken);
        }

        /// <summary>
        /// The local account named after the task type, created when missing, with the given
        /// password that never expires and that the user cannot change.
        /// </summary>
        public Task<Result<UserInfo>> GetTaskUserAccountAsync(TaskType taskType, string securePassword, IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // The account name is the enum member's name, so each task type has one fixed
                // account, and a later call for the same type reuses it.
                var username = taskType.ToString();
                this.logger.Verbose("GetTaskUserAccountAsync {username}", username);
                try
                {
                    // An existing account is found by its SAM name; otherwise a new principal is
                    // built in memory and only exists on the machine after Save. Either way the
                    // principal is disposed before the context.
                    using (var context = new PrincipalContext(ContextType.Machine))
                    using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, username) ?? new UserPrincipal(context) { Name = username, SamAccountName = username })
                    {
                        // These settings and the password are applied on every call, so an
                        // existing account gets its password reset to the one given and is enabled
                        // again.
                        user.Description = "Runs the scheduled task " + username;
                        user.PasswordNeverExpires = true;
                        user.UserCannotChangePassword = true;
                        user.Enabled = true;
                        user.SetPassword(securePassword);
                        user.Save();

                        // WindowsIdentity in MACHINE\name form is what task registration uses,
                        // Username is what the group lookup uses, and Path is the WinNT path of
                        // the same account; the password is handed back as given for registering
                        // the task.
                        return Result.Ok(new UserInfo
                        {
                            Path = "WinNT://" + Environment.MachineName + "/" + username,
                            Username = username,
                            WindowsIdentity = Environment.MachineName + @"\" + username,
                            Password = securePassword,
                        });
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("Preparing task user {username} failed with: {errorMessage}", username, ex.Message);
                    return Result.Fail<UserInfo>($"Preparing task user {username} failed with: {ex.Message}");
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Grants the user right (e.g. SeBatchLogonRight) through the local security authority.
        /// </summary>
        public Task<Result> GrantUserRightsAsync(string username, string privilegeName, IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                this.logger.Verbose("GrantUserRightsAsync {username} {privilegeName}", username, privilegeName);
                var policy = IntPtr.Zero;
                try
                {
                    // Translate resolves a bare local name or MACHINE\name and throws when no
                    // account matches, which the catch turns into a failed Result.
                    var sid = (SecurityIdentifier)new NTAccount(username).Translate(typeof(SecurityIdentifier));
                    // LsaAddAccountRights takes the SID as raw bytes, so it is written into an
                    // array sized exactly by BinaryLength.
                    var sidBytes = new byte[sid.BinaryLength];
                    sid.GetBinaryForm(sidBytes, 0);

                    // A zeroed attributes struct is passed, and a null system name opens the
                    // policy of the local machine.
                    var attributes = new NativeMethods.LsaObjectAttributes();
                    var status = NativeMethods.LsaOpenPolicy(null, ref attributes, NativeMethods.PolicyCreateAccount | NativeMethods.PolicyLookupNames, out policy);
                    // Status 0 is success for these NTSTATUS calls; a failed open skips the grant
                    // and its status goes into the failure message below.
                    if (status == 0)
                    {
                        // Length counts bytes without a terminator and MaximumLength with one:
                        // SeBatchLogonRight has 17 characters, giving 34 and 36.
                        var right = new NativeMethods.LsaUnicodeString
                        {
                            Buffer = privilegeName,
                            Length = (ushort)(privilegeName.Length * sizeof(char)),
                            MaximumLength = (ushort)((privilegeName.Length + 1) * sizeof(char)),
                        };
                        // One right is granted per call; a right the account already holds is
                        // ignored by the LSA, so granting twice still succeeds.
                        status = NativeMethods.LsaAddAccountRights(policy, sidBytes, new[] { right }, 1);
                    }

                    // LsaNtStatusToWinError turns the NTSTATUS of the failed open or grant into a
                    // Win32 code, whose text Win32Exception supplies.
                    return status == 0
                        ? Result.Ok()
                        : Result.Fail($"Granting {privilegeName} to {username} failed with: {new Win32Exception(NativeMethods.LsaNtStatusToWinError(status)).Message}");
                }
                catch (Exception ex)
                {
                    return Result.Fail($"Granting {privilegeName} to {username} failed with: {ex.Message}");
                }
                finally
                {
                    // The policy handle is closed only when LsaOpenPolicy set it, also when
                    // Translate or the grant threw.
                    if (policy != IntPtr.Zero)
                    {
                        IpPbxConfigUtility.NativeMethods.LsaClose(policy);
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Local groups are found by their well-known SID, so their localized names do not matter.
        /// </summary>
        public Task<Result<AddToGroupResult>> AddUserToWindowsGroupAsync(WindowsGroupType groupType, UserInfo userInfo, IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                this.logger.Verbose("AddUserToWindowsGroupAsync {username} {groupType}", userInfo.Username, groupType);
                // Unknown group types are rejected before any account is looked up.
                var groupSid = GetGroupSid(groupType);
                if (groupSid == null)
                {
                    return Result.Fail<AddToGroupResult>($"No local group is known for group type {groupType}");
                }

                try
                {
                    // Both lookups use the local account database, the group by SID and the user
                    // by the SAM name in UserInfo, so the account must already exist.
                    using (var context = new PrincipalContext(ContextType.Machine))
                    using (var group = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, groupSid))
                    using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userInfo.Username))
                    {
                        if (group == null || user == null)
                        {
                            return Result.Fail<AddToGroupResult>($"Group {groupSid} or user {userInfo.Username} not found");
                        }

                        // Checking membership first reports AlreadyInGroup instead of letting
                        // Members.Add throw for an existing member; GroupName is the group's
                        // localized name as read from the machine.
                        if (group.Members.Contains(user))
                        {
                            return Result.Ok(new AddToGroupResult { GroupName = group.Name, WindowsGroupEvent = WindowsGroupEvent.AlreadyInGroup });
                        }

                        group.Members.Add(user);
                        // The membership change reaches the machine only on Save.
                        group.Save();
                        return Result.Ok(new AddToGroupResult { GroupName = group.Name, WindowsGroupEvent = WindowsGroupEvent.Added });
                    }
                }
                catch (Exception ex)
                {
                    return Result.Fail<AddToGroupResult>($"Adding {userInfo.Username} to group {groupSid} failed with: {ex.Message}");
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Each call makes a new Task Scheduler COM object; Connect with all arguments missing
        /// binds it to the local computer as the current user.
        /// </summary>
        private static ITaskService Connect()
        {
            ITaskService service = new TaskScheduler.TaskScheduler();
            service.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            return service;
        }

        /// <summary>
        /// Maps the three known group types to their SIDs and any other value to null, which
        /// AddUserToWindowsGroupAsync turns into a failure.
        /// </summary>
        private static string GetGroupSid(WindowsGroupType groupType)
        {
            switch (groupType)
            {
                case WindowsGroupType.IisIUsrs:
                    return IisIUsrsSid;
                case WindowsGroupType.PerformanceLogUsers:
                    return PerformanceLogUsersSid;
                case WindowsGroupType.AdminGroup:
                    return AdministratorsSid;
                default:
                    return null;
            }
        }
    }
}
