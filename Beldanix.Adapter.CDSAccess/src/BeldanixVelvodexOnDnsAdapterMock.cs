using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CDSAccess
{
    public class BeldanixVelvodexOnDnsAdapterMock : IBeldanixVelvodexOnDns
    {
        private readonly DnsRegistration dnsRegistration;
        private readonly ILogger logger;

        public BeldanixVelvodexOnDnsAdapterMock(ILogger logger)
        {
            this.logger = logger;
            dnsRegistration = new DnsRegistration
            {
                PublicIpAddress = "127.0.0.1",
                Servername = "MyServer"
            };
        }


        public Task<Result<DnsRegistration>> RegisterDnsAsync(string ipAddress,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("RegisterDnsAsync, ipAddress: {ipAddress}",ipAddress);
                if (!string.IsNullOrWhiteSpace(ipAddress))
                {
                    return Result.Ok<DnsRegistration>(new DnsRegistration
                    {
                        PublicIpAddress = ipAddress, Servername = dnsRegistration.Servername
                    });
                }
                // Returns the shared instance itself, as UpdateDnsAsync does, so changes a caller
                // makes to it show up in later results of both methods.
                return Result.Ok(dnsRegistration);
            }, cancellationToken);
        }


        public Task<Result<DnsRegistration>> UpdateDnsAsync(
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("UpdateDnsAsync");
                return Result.Ok(dnsRegistration);
            }, cancellationToken);
        }

        public Task<Result> RemoveDnsAsync(
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("RemoveDnsAsync");
                return Result.Ok();
            }, cancellationToken);
        }

        public Task<Result<DnsRegistration>> AddChallengeAsync(string token,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("AddChallengeAsync for challenge: {token}", token);
                // Returns a new copy of the fixed registration. The token is only logged and not
                // recorded, so RemoveChallengeAsync has nothing to undo.
                return Result.Ok(new DnsRegistration
                {
                    PublicIpAddress = dnsRegistration.PublicIpAddress, 
                    Servername = dnsRegistration.Servername
                });
            }, cancellationToken);
        }


        public Task<Result> RemoveChallengeAsync(
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("RemoveChallengeAsync");
                return Result.Ok();
            },cancellationToken);
        }
    }
}
