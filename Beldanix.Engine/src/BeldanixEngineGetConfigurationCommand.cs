/*
 * Reads configuration, certificate info, RemoteConnector info and trust state from the
 * configuration store, one awaited call per method, with progress and token passed through. A
 * failed result goes back as the same result with one more error, and the closing verbose log is
 * then skipped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;

namespace Beldanix.Engine
{
    /// <summary>
    /// Thin wrapper around IBeldanixConfiguration. Each read logs, and on failure adds
    /// GetBeldanixConfigFailed (or IsTrustEstablishedFailed for the trust check) to the
    /// underlying errors.
    /// </summary>
    public class BeldanixEngineGetConfigurationCommand : IBeldanixEngineGetConfigurationCommand
    {
        private readonly ILogger logger;
        private readonly IBeldanixConfiguration beldanixConfiguration;


        public BeldanixEngineGetConfigurationCommand(IBeldanixConfiguration beldanixConfiguration, ILogger logger)
        {
            this.beldanixConfiguration = beldanixConfiguration;
            this.logger = logger;
        }

        /// <summary>
        /// Progress may be null, as the certificate command passes it, and is forwarded unchanged
        /// to the store.
        /// </summary>
        public async Task<Result<BeldanixConfiguration>> GetConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("Get configuration");

            var result = await beldanixConfiguration.GetBeldanixConfigurationAsync(progress, cancellationToken).ConfigureAwait(false);
            if (result.IsFailed)
            {
                return result.WithError(new BeldanixError(ErrorCode.GetBeldanixConfigFailed, "Get beldanix configuration failed"));
            }

            logger.Verbose("Get configuration done");

            return result;
        }

        public async Task<Result<CertificateInfo>> GetCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("Get certificate info");

            var result = await beldanixConfiguration.GetBeldanixCertificateInfoAsync(progress, cancellationToken).ConfigureAwait(false);
            if (result.IsFailed)
            {
                // This uses the same GetBeldanixConfigFailed code as the configuration read, so
                // only the message tells the two failures apart.
                return result.WithError(new BeldanixError(ErrorCode.GetBeldanixConfigFailed, "Get certificate info failed"));
            }

            logger.Verbose("Get certificate info done");

            return result;
        }

        public async Task<Result<RemoteConnectorInfo>> GetRemoteConnectorInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("Get RemoteConnector info");

            var result = await beldanixConfiguration.GetRemoteConnectorInfoAsync(progress, cancellationToken).ConfigureAwait(false);
            if (result.IsFailed)
            {
                return result.WithError(new BeldanixError(ErrorCode.GetBeldanixConfigFailed, "Get RemoteConnector info failed"));
            }

            logger.Verbose("Get RemoteConnector info done");

            return result;
        }

        /// <summary>
        /// A successful result holding false means trust is not established. A failed result means
        /// the check itself could not be made.
        /// </summary>
        public async Task<Result<bool>> IsTrustEstablished(IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("Is trust established");

            var result = await beldanixConfiguration.IsTrustEstablishedAsync(progress, cancellationToken).ConfigureAwait(false);
            if (result.IsFailed)
            {
                return result.WithError(new BeldanixError(ErrorCode.IsTrustEstablishedFailed, "IsTrustEstablished failed"));
            }

            // Only a successful check logs its value, so the log shows true or false only when the
            // store answered.
            logger.Verbose("IsTrustEstablished returned: {result}", result.Value);

            return result;
        }

    }
}
