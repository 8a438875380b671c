/*
 * Scheduled-task and account operations. These cover installing a task described by
 * TaskSchedulerInfo to run a TaskAction under a UserInfo account, removing a task by name, and
 * obtaining the account for a TaskType from a password. They also grant a named privilege and add
 * a user to a Windows group. All return FluentResults Results asynchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixTaskScheduler
    {
        Task<Result> InstallTaskAsync(TaskSchedulerInfo taskSchedulerInfo, UserInfo userInfo, TaskAction taskAction, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveTaskAsync(string taskName, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<UserInfo>> GetTaskUserAccountAsync(TaskType taskType, string securePassword, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> GrantUserRightsAsync(string username, string privilegeName, IProgress<int> progress, CancellationToken cancellationToken);
        /// <summary>
        /// The AddToGroupResult tells whether the user was newly added or already a member.
        /// </summary>
        Task<Result<AddToGroupResult>> AddUserToWindowsGroupAsync(WindowsGroupType groupType, UserInfo userInfo, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
