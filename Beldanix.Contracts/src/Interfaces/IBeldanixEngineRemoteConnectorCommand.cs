/*
 * Engine commands that set the remote connector's endpoint access, enable or disable it, and
 * generate Cds self-signed certificates. Each is asynchronous, takes progress and a cancellation
 * token, and returns a value-less FluentResults Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixEngineRemoteConnectorCommand
    {
        Task<Result> SetRemoteConnectorAccessAsync(RemoteConnectorAccessInfo remoteConnectorAccessInfo, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetRemoteConnectorEnableAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetRemoteConnectorDisableAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> GenerateCdsSelfSignedCertificatesAsync(IProgress<int> progress, CancellationToken cancellationToken);
    }
}
