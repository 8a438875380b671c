/*
 * Forwards DNS record operations and challenge operations to IBeldanixVelvodexOnDns and keeps no
 * state of its own between calls. Successful registration and update return the resulting
 * DnsRegistration in a new result, while removals and challenge calls return a plain success. The
 * output is split between two loggers: failures go to an event-log-tagged logger, and routine
 * tracing goes to the injected one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using Serilog.Core;

namespace Beldanix.Engine
{
    /// <summary>
    /// Forwards DNS registration and challenge calls. On failure it writes the first inner error
    /// message to the event log and adds a coded BeldanixError.
    /// </summary>
    public class BeldanixEngineVelvodexOnDnsCommand : IBeldanixEngineVelvodexOnDnsCommand
    {
        private readonly IBeldanixConfiguration configuration;
        private readonly ILogger eventLogger;
        private readonly ILogger logger;
        private readonly IBeldanixVelvodexOnDns velvodexOnDns;

        public BeldanixEngineVelvodexOnDnsCommand(IBeldanixVelvodexOnDns velvodexOnDns, IBeldanixConfiguration configuration, ILogger logger)
        {
            this.velvodexOnDns = velvodexOnDns;
            this.configuration = configuration;
            this.logger = logger;

            // Built from the static Serilog Log rather than the injected logger, with an EventLog
            // property set to true on every event. It therefore writes through whatever Log.Logger
            // is configured globally, not through the logger passed in.
            eventLogger = Log.ForContext("EventLog", true);
        }

        public async Task<Result<DnsRegistration>> RegisterDnsAsync(string ipAddress, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // The IP address is optional, so a null or empty value is logged and forwarded
            // unchanged.
            logger.Verbose("RegisterDnsAsync with optional static ip: {ipAddress}", ipAddress);

            var dnsResult = await velvodexOnDns.RegisterDnsAsync(ipAddress, progress, cancellationToken);
            if (dnsResult.IsFailed)
            {
                // FirstOrDefault with ?. gives a null message instead of throwing when the failed
                // result carries no errors; any later errors are not logged here.
                eventLogger.Error("Register DNS failed with: {errorMessage}", dnsResult.Errors.FirstOrDefault()?.Message);
                return dnsResult.WithError(new BeldanixError(ErrorCode.RegisterDnsFailed, "Register DNS failed"));
            }

            logger.Verbose("RegisterDnsAsync done");
            // A new result is built from the value, so success reasons on dnsResult are not passed
            // on.
            return Result.Ok(dnsResult.Value);
        }

        public async Task<Result<DnsRegistration>> UpdateDnsAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("UpdateDnsAsync");

            var dnsResult = await velvodexOnDns.UpdateDnsAsync(progress, cancellationToken);
            if (dnsResult.IsFailed)
            {
                eventLogger.Error("Update DNS failed with: {errorMessage}", dnsResult.Errors.FirstOrDefault()?.Message);
                return dnsResult.WithError(new BeldanixError(ErrorCode.UpdateDnsFailed, "Update DNS failed"));
            }

            logger.Verbose("UpdateDnsAsync done");
            return Result.Ok(dnsResult.Value);
        }

        public async Task<Result> RemoveDnsAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("RemoveDnsAsync");

            var dnsResult = await velvodexOnDns.RemoveDnsAsync(progress, cancellationToken);
            if (dnsResult.IsFailed)
            {
                eventLogger.Error("Remove DNS entry failed with: {errorMessage}", dnsResult.Errors.FirstOrDefault()?.Message);
                return dnsResult.WithError(new BeldanixError(ErrorCode.RemoveDnsFailed, "Remove DNS entry failed"));
            }

            logger.Verbose("RemoveDnsAsync done");
            return Result.Ok();
        }

        public async Task<Result> AddDnsChallengeAsync(string challengeToken, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // The challenge token is logged in full at Verbose level.
            logger.Verbose("AddDnsChallengeAsync with token {challengeToken}", challengeToken);

            var dnsResult = await velvodexOnDns.AddChallengeAsync(challengeToken, progress, cancellationToken);
            if (dnsResult.IsFailed)
            {
                eventLogger.Error("Add DNS challenge failed with: {errorMessage}",
                    dnsResult.Errors.FirstOrDefault()?.Message);
                // The result of AddChallengeAsync is converted with ToResult to the non-generic
                // Result this method returns, which keeps its errors and drops its value.
                return dnsResult.ToResult().WithError(new BeldanixError(ErrorCode.AddDnsChallengeFailed,
                    "Add DNS challenge failed"));
            }

            logger.Verbose("AddDnsChallengeAsync done");
            return Result.Ok();
        }

        public async Task<Result> RemoveDnsChallengeAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("RemoveDnsChallengeAsync");

            var dnsResult = await velvodexOnDns.RemoveChallengeAsync(progress, cancellationToken);
            if (dnsResult.IsFailed)
            {
                eventLogger.Error("Remove DNS challenge failed with: {errorMessage}",
                    dnsResult.Errors.FirstOrDefault()?.Message);
                return dnsResult.WithError(new BeldanixError(ErrorCode.RemoveDnsChallengeFailed,
                    "Remove DNS challenge failed"));
            }

            logger.Verbose("RemoveDnsChallengeAsync done");
            return Result.Ok();
        }
    }
}
