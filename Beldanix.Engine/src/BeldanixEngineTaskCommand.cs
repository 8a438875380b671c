/*
 * Installs and removes a scheduled Windows task that runs the command-line tool sitting next to
 * the running executable. Installing is a fixed chain. It gets a task account for a fresh random
 * password, adds that account to two Windows groups and registers its identity through the
 * configuration. It then locates the tool, builds the action and settings from the task type,
 * installs the task, and grants the batch logon right and the deny-interactive-logon right. Any
 * failing step ends the chain and returns with an InstallScheduledTaskFailed error among its
 * errors, while steps already done stay in place. Removal finds the task by the same name the
 * installer gives it.
 */
namespace Beldanix.Engine {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using FluentResults;
    using Serilog;
    using global::Beldanix.Contracts.Interfaces;
    using global::Beldanix.Contracts.Models;

    public class BeldanixEngineTaskCommand : IBeldanixEngineTaskCommand {
        private const string BatchLogonRight = "SeBatchLogonRight";
        private const string DenyInteractiveLogonRight = "SeDenyInteractiveLogonRight";
        private const string BeldanixCliExe = "Beldanix.Cli.exe";

        private readonly IBeldanixConfiguration configuration;
        private readonly ILogger eventLogger;
        private readonly ILogger logger;
        private readonly IBeldanixTaskScheduler taskScheduler;

        public BeldanixEngineTaskCommand(ILogger logger, IBeldanixTaskScheduler taskScheduler, IBeldanixConfiguration beldanixConfiguration) {
            this.taskScheduler = taskScheduler;
            this.configuration = beldanixConfiguration;
            this.logger = logger;
            // ForContext attaches the property EventLog = true to every event written through
            // eventLogger, so failures and completed installs go through it, while plain progress
            // lines use logger without that property.
            this.eventLogger = logger.ForContext("EventLog", true);
        }

        public async Task<Result> InstallTaskAsync(TaskType taskType, IProgress<int> progress, CancellationToken cancellationToken) {
            this.logger.Verbose("Install task {taskType}", taskType);

            // A new password is drawn on every install and passed straight to the scheduler with
            // the task type; this class keeps no copy of it.
            var password = this.configuration.GetRandomPassword();

            var getTaskUserAccountResult = await this.taskScheduler.GetTaskUserAccountAsync(taskType, password, progress, cancellationToken);
            if (getTaskUserAccountResult.IsFailed) {
                this.eventLogger.Error("Get task user account failed with: {errorMessage}", getTaskUserAccountResult.Errors.FirstOrDefault()?.Message);
                // ToResult drops the account value but keeps the scheduler's errors, so the caller
                // sees those first, followed by the generic install error.
                return getTaskUserAccountResult.ToResult().WithError(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
            }

            var userInfo = getTaskUserAccountResult.Value;

            // Both group memberships must succeed before the task is touched;
            // AddUserToWindowsGroup already logs and wraps its own failure, so its result is
            // returned unchanged.
            var addUserToGroupResult = await this.AddUserToWindowsGroup(WindowsGroupType.IisIUsrs, userInfo, progress, cancellationToken);
            if (addUserToGroupResult.IsFailed) {
                return addUserToGroupResult;
            }

            addUserToGroupResult = await this.AddUserToWindowsGroup(WindowsGroupType.PerformanceLogUsers, userInfo, progress, cancellationToken);
            if (addUserToGroupResult.IsFailed) {
                return addUserToGroupResult;
            }

            // The configuration receives the account's Windows identity, not its username, and its
            // failure result gets the generic install error appended directly, without a ToResult
            // step, because it carries no value.
            var addUserToDnsAdminsResult = await this.configuration.AddVelvodexOnDnsAdminUser(userInfo.WindowsIdentity, progress, cancellationToken);
            if (addUserToDnsAdminsResult.IsFailed) {
                this.eventLogger.Error("Add user {user} to database failed with: {errorMessage}", userInfo.WindowsIdentity, addUserToDnsAdminsResult.Errors.FirstOrDefault()?.Message);
                return addUserToDnsAdminsResult.WithError(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
            }

            // Locating the tool before the scheduler call means a missing executable stops the
            // install before any task exists, though the group changes above remain.
            var getBeldanixCliFilepath = this.GetBeldanixCliFilepath();
            if (getBeldanixCliFilepath.IsFailed) {
                return getBeldanixCliFilepath.ToResult();
            }

            var action = this.CreateTaskAction(taskType, getBeldanixCliFilepath.Value);
            var taskSchedulerInfo = this.CreateTaskSchedulerInfo(taskType);
            var installTaskResult = await this.taskScheduler.InstallTaskAsync(taskSchedulerInfo, userInfo, action, progress, cancellationToken);
            if (installTaskResult.IsFailed) {
                this.eventLogger.Error("Installing scheduled task {taskName} for user {username} failed with: {errorMessage}", taskSchedulerInfo.TaskName, userInfo.Username, installTaskResult.Errors.FirstOrDefault()?.Message);
                return installTaskResult.WithError(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
            }

            // The rights are granted only after the task is installed, so a failure here returns
            // with the task already registered for this account.
            var grantUserRightsResult = await this.taskScheduler.GrantUserRightsAsync(userInfo.Username, BatchLogonRight, progress, cancellationToken);
            if (grantUserRightsResult.IsFailed) {
                this.eventLogger.Error("Grant user right {batchLogonRight} of scheduled task user {username} failed with: {errorMessage}", BatchLogonRight, userInfo.Username, grantUserRightsResult.Errors.FirstOrDefault()?.Message);
                return grantUserRightsResult.WithError(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
            }

            // Granting SeDenyInteractiveLogonRight through the same call is what keeps the task
            // account from logging on interactively while it can still run as a batch job.
            grantUserRightsResult = await this.taskScheduler.GrantUserRightsAsync(userInfo.Username, DenyInteractiveLogonRight, progress, cancellationToken);
            if (grantUserRightsResult.IsFailed) {
                this.eventLogger.Error("Deny interactive logon right of scheduled task user {username} failed with: {errorMessage}", userInfo.Username, grantUserRightsResult.Errors.FirstOrDefault()?.Message);
                return grantUserRightsResult.WithError(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
            }

            this.eventLogger.Information("Installed scheduled task {taskName} for user {userName}", taskSchedulerInfo.TaskName, userInfo.Username);

            return Result.Ok();
        }

        public async Task<Result> RemoveTaskAsync(TaskType taskType, IProgress<int> progress, CancellationToken cancellationToken) {
            this.logger.Verbose("Remove task {taskType}", taskType);
            // The enum name is the task name, just as CreateTaskSchedulerInfo sets it, so for
            // IpPbxVelvodexOnDns both sides use the text "IpPbxVelvodexOnDns"; renaming an enum
            // member makes removal look for the new name.
            var taskName = taskType.ToString();

            var removeTaskResult = await this.taskScheduler.RemoveTaskAsync(taskName, progress, cancellationToken);
            if (removeTaskResult.IsFailed) {
                return removeTaskResult.WithError(new BeldanixError(ErrorCode.RemoveScheduledTaskFailed, "Could not remove scheduled task."));
            }

            this.logger.Verbose("Remove task done");

            return Result.Ok();
        }

        /// <summary>
        /// Wraps the scheduler's group add with event logging; the returned event tells whether the
        /// user was actually added, and only the Added outcome is logged, so every other successful
        /// outcome leaves no event.
        /// </summary>
        private async Task<Result> AddUserToWindowsGroup(WindowsGroupType groupType, UserInfo userInfo, IProgress<int> progress, CancellationToken cancellationToken) {
            this.logger.Information("Add user {username} to windows group for group type {groupType}", userInfo.Username, groupType);

            var addToWindowsGroupResult = await this.taskScheduler.AddUserToWindowsGroupAsync(groupType, userInfo, progress, cancellationToken);
            if (addToWindowsGroupResult.IsFailed) {
                this.eventLogger.Error("Could not add user {user} to Windows Group. Failed with: {errorMessage}", userInfo.Username, addToWindowsGroupResult.Errors.FirstOrDefault()?.Message);
                return addToWindowsGroupResult.ToResult().WithError(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
            }

            if (addToWindowsGroupResult.Value.WindowsGroupEvent == WindowsGroupEvent.Added) {
                this.eventLogger.Information("User {user} added to group {group}", userInfo.Username, addToWindowsGroupResult.Value.GroupName);
            }

            return Result.Ok();
        }

        private Result<string> GetBeldanixCliFilepath() {
            // MainModule or FileName may be null; new FileInfo(null) then throws
            // ArgumentNullException, which the catch below turns into a failed result instead of
            // an exception.
            var runningExecutablePath = Process.GetCurrentProcess().MainModule?.FileName;
            string beldanixCliFilepath;

            try {
                // Beldanix.Cli.exe is expected in the same folder as the running executable.
                beldanixCliFilepath = Path.Combine(new FileInfo(runningExecutablePath).DirectoryName, BeldanixEngineTaskCommand.BeldanixCliExe);
            }
            catch (Exception ex) {
                this.logger.Error("GetBeldanixCliFilepath failed with: {errorMessage}", ex.Message);
                this.eventLogger.Error("Could not find executable for BELDANIX Cli. Failed with: {errorMessage}", ex.Message);
                return Result.Fail(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
            }

            // The path is only assembled from the folder, so existence is checked separately; a
            // missing file fails with the same error code as a path that could not be built.
            if (File.Exists(beldanixCliFilepath)) {
                return Result.Ok(beldanixCliFilepath);
            }

            this.logger.Error("File {beldanixCliFileName} does not exist.", beldanixCliFilepath);
            this.eventLogger.Error("File {beldanixCliFileName} does not exist.", beldanixCliFilepath);
            return Result.Fail(new BeldanixError(ErrorCode.InstallScheduledTaskFailed, "Could not install Scheduled Task"));
        }

        /// <summary>
        /// Any task type other than IpPbxVelvodexOnDns gets the certificate renewal action. The daily
        /// trigger is 02:00 local time, counted from today's date.
        /// </summary>
        private TaskAction CreateTaskAction(TaskType taskType, string cliExecutablePath) {
            // The DNS-update task passes its own subcommand, while all other task types share the
            // renewal arguments below; both use the same tool path and start time.
            if (taskType == TaskType.IpPbxVelvodexOnDns) {
                return new TaskAction {
                    ExecutablePath = cliExecutablePath,
                    Arguments = "swyxondns update",
                    DailyTriggerStartTime = DateTime.Today + TimeSpan.FromHours(2),
                };
            }

            return new TaskAction {
                ExecutablePath = cliExecutablePath,
                Arguments = "renew-letsencrypt",
                DailyTriggerStartTime = DateTime.Today + TimeSpan.FromHours(2),
            };
        }

        private TaskSchedulerInfo CreateTaskSchedulerInfo(TaskType taskType) {
            // RunElevated and the author are the same for every task type; only the description
            // depends on the type.
            var scheduler = new TaskSchedulerInfo {
                TaskName = taskType.ToString(),
                TaskAuthor = "IpPbx",
                RunElevated = true,
            };

            if (taskType == TaskType.IpPbxVelvodexOnDns) {
                scheduler.TaskDescription = "This task detects the dynamic public IP address and updates the associated FQDN in the VelvodexON DNS.";
            }
            else {
                scheduler.TaskDescription = "This task triggers the Let's Encrypt client to check the validity of the certificate and to renew it before it expires.";
            }

            return scheduler;
        }
    }
}
