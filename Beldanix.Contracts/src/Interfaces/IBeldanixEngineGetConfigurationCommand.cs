/*
 * Read-only engine commands returning the stored configuration, certificate info, remote connector
 * info and whether trust is established. Each is asynchronous with progress and a cancellation
 * token, and wraps its value in a FluentResults Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixEngineGetConfigurationCommand
    {
        Task<Result<BeldanixConfiguration>> GetConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<CertificateInfo>> GetCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<RemoteConnectorInfo>> GetRemoteConnectorInfoAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<Boolean>> IsTrustEstablished(IProgress<int> progress, CancellationToken cancellationToken);
    }
}
