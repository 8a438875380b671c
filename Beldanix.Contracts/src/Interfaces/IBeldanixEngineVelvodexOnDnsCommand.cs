/*
 * Engine commands for Velvodex on DNS: register an IP address, update or remove the registration,
 * and add or remove a challenge token. Register and update return a DnsRegistration. Adding a
 * challenge here returns no registration, unlike IBeldanixVelvodexOnDns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixEngineVelvodexOnDnsCommand
    {
        Task<Result<DnsRegistration>> RegisterDnsAsync(string ipAddress, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<DnsRegistration>> UpdateDnsAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveDnsAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> AddDnsChallengeAsync(string challengeToken, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveDnsChallengeAsync(IProgress<int> progress, CancellationToken cancellationToken);
    }
}
