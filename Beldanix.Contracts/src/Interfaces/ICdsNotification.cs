/*
 * Sends one notification carrying a DcfProvisioningProtocol and InstallationState values keyed by
 * string, returning only success or errors.
 */
using FluentResults;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface ICdsNotification
    {
        Task<Result> NotifyChangesAsync(
            DcfProvisioningProtocol provisioningProtocol,
            IDictionary<string, InstallationState> installationStates,
            IProgress<int> progress,
            CancellationToken cancellationToken);
    }
}
