/*
 * Registers the server's DNS name and manages DNS challenge tokens through the admin facade that
 * DoWithLibManager supplies. Every facade use sets the request timeout before calling it.
 * Registering and adding a challenge push a request and then poll GetDnsRegistration about once a
 * second until the registration's State carries the wanted flag. The remove methods send the
 * request and report success without checking the result. All work runs inside Task.Run, and
 * progress is never reported.
 */
using FluentResults;
using Beldanix.Adapter.CDSAccess.Interfaces;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using SWConfigDataClientLib;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CDSAccess
{
    public class BeldanixVelvodexOnDnsAdapter : IBeldanixVelvodexOnDns
    {
        private readonly ILibManagerAccess libManagerAccess;
        private readonly ILogger logger;

        /// <summary>
        /// Applied to the facade before every request in this class, including each polling query.
        /// </summary>
        private const int REQUEST_TIMEOUT = 60000;

        public BeldanixVelvodexOnDnsAdapter(ILogger logger, ILibManagerAccess libManagerAccess)
        {
            this.logger = logger;
            this.libManagerAccess = libManagerAccess;
        }

        /// <summary>
        /// ipAddress may be empty; UpdateDnsAsync passes string.Empty.
        /// </summary>
        public Task<Result<DnsRegistration>> RegisterDnsAsync(string ipAddress, IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("RegisterDnsAsync. Optional public ip address: {ipAddress}", ipAddress);

                Result<DnsRegistration> registerResult = libManagerAccess.DoWithLibManager<DnsRegistration>(libManager =>
                {
                    SWConfigDataClientLib.Proxies.Admin.AdminFacade facade = libManager.GetAdminFacade();
                    facade.Timeout = REQUEST_TIMEOUT;
                    // A null reply from the push becomes a failure; a successful push carries no
                    // value here, because the registration data comes from polling.
                    return facade.PushDnsRegistration(ipAddress) == null ? Result.Fail("Could not register dns") : Result.Ok();
                });

                // A failed push returns at once and skips polling.
                if (registerResult.IsFailed)
                {
                    return registerResult;
                }

                // Completes only once the server reports the registration flag, not merely when
                // the push was accepted.
                return (await PollRegistrationState(cancellationToken, IpPbx.Configuration.Model.Info.DnsRegistrationState.DnsRegistrationStateSet));
            }, cancellationToken);
        }

        /// <summary>
        /// Logs and delegates on the calling thread; the Task.Run inside RegisterDnsAsync does the
        /// work.
        /// </summary>
        public Task<Result<DnsRegistration>> UpdateDnsAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("UpdateDnsAsync");
            return RegisterDnsAsync(string.Empty, progress, cancellationToken);
        }

        public Task<Result> RemoveDnsAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() =>
                {
                    logger.Verbose("RemoveDnsAsync");
                    // The lambda reports success whatever RemoveDnsRegistration does, and no
                    // polling follows.
                    return libManagerAccess.DoWithLibManager(libManager =>
                    {
                        SWConfigDataClientLib.Proxies.Admin.AdminFacade facade = libManager.GetAdminFacade();
                        facade.Timeout = REQUEST_TIMEOUT;
                        // Uses the same key that PollRegistrationState reads back.
                        facade.RemoveDnsRegistration("IpPbxServer");
                        return Result.Ok();
                    });
                }, cancellationToken);

        public Task<Result<DnsRegistration>> AddChallengeAsync(string token, IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("Add dns challenge token: {token}", token);

                Result<DnsRegistration> addChallengeResult = libManagerAccess.DoWithLibManager<DnsRegistration>(libManager =>
                {
                    SWConfigDataClientLib.Proxies.Admin.AdminFacade facade = libManager.GetAdminFacade();
                    facade.Timeout = REQUEST_TIMEOUT;
                    return facade.PushDnsChallenge(token) == null ? Result.Fail("Could not push dns challenge") : Result.Ok();
                });

                if (addChallengeResult.IsFailed)
                {
                    return addChallengeResult;
                }

                // Waits for the challenge flag rather than the registration flag.
                return (await PollRegistrationState(cancellationToken, IpPbx.Configuration.Model.Info.DnsRegistrationState.DnsChallengeStateSet));
            }, cancellationToken);
        }

        public Task<Result> RemoveChallengeAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() =>
            {
                logger.Verbose("RemoveChallengeAsync");
                return libManagerAccess.DoWithLibManager(libManager =>
                {
                    SWConfigDataClientLib.Proxies.Admin.AdminFacade facade = libManager.GetAdminFacade();
                    facade.Timeout = REQUEST_TIMEOUT;
                    facade.RemoveDnsChallenge("IpPbxServer");
                    return Result.Ok();
                });
            }, cancellationToken);

        /// <summary>
        /// retryCount is raised before the loop test, so a value of 1 through 15 loops again and
        /// the sixteenth query is the last. That gives at most 16 queries, each preceded by a
        /// one-second delay, so at least 16 seconds before giving up.
        /// </summary>
        private async Task<Result<DnsRegistration>> PollRegistrationState(CancellationToken cancellationToken, IpPbx.Configuration.Model.Info.DnsRegistrationState filter)
        {
            logger.Verbose("Poll registration state for '{filter}'", filter);

            // poll registration state
            int retryCount = 0;

            do
            {
                retryCount++;
                logger.Verbose("Retry count {retryCount}", retryCount);
                // Waiting before the first query gives the server time to act on the push.
                // Cancellation during the delay throws, so the caller's task ends cancelled rather
                // than with a Fail result.
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);

                // try to get dns registration status
                Result<IpPbx.Configuration.Model.Info.DnsRegistration> registrationStatusResult = libManagerAccess.DoWithLibManager<IpPbx.Configuration.Model.Info.DnsRegistration>(libManager =>
                {
                    SWConfigDataClientLib.Proxies.Admin.AdminFacade facade = libManager.GetAdminFacade();
                    facade.Timeout = REQUEST_TIMEOUT;
                    IpPbx.Configuration.Model.Info.DnsRegistration registration = facade.GetDnsRegistration("IpPbxServer");
                    return registration == null ? Result.Fail("Could not get dns registration") : Result.Ok(registration);
                });

                // State is tested as bit flags, so other flags may be set too. For example, a
                // State holding both the registration and challenge flags satisfies either filter.
                // A failed query does not end the loop; it just moves on to the next attempt.
                if (registrationStatusResult.IsSuccess && (registrationStatusResult.Value.State & filter) == filter)
                {
                    // Copies only the public IP address and server name into the contract model.
                    return Result.Ok(new DnsRegistration
                    {
                        PublicIpAddress = registrationStatusResult.Value.PublicIpAddress,
                        Servername = registrationStatusResult.Value.ServerName
                    });
                }
            } while (retryCount <= 15 && !cancellationToken.IsCancellationRequested);

            // Reached after the sixteenth unmatched query, or when the token was cancelled after a
            // query.
            return Result.Fail($"Polling dns registration state for '{filter}' failed");
        }
    }
}
