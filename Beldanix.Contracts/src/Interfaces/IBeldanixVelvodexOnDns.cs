/*
 * Velvodex on DNS service contract: register an IP address, update or remove the registration, and
 * add or remove a challenge token. Register, update and add-challenge return the resulting
 * DnsRegistration, while removals return only success or errors.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixVelvodexOnDns
    {
        Task<Result<DnsRegistration>> RegisterDnsAsync(string ipAddress, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<DnsRegistration>> UpdateDnsAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveDnsAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<DnsRegistration>> AddChallengeAsync(string token, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveChallengeAsync(IProgress<int> progress, CancellationToken cancellationToken);
    }
}
