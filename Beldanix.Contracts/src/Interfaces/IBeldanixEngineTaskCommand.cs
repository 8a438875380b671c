/*
 * Installs or removes the task chosen by TaskType, asynchronously with progress and cancellation,
 * returning a value-less FluentResults Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixEngineTaskCommand
    {
        Task<Result> InstallTaskAsync(TaskType taskType, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveTaskAsync(TaskType taskType, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
