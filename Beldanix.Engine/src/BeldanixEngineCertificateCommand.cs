/*
 * Installs, generates, renews and removes the certificate used by a set of services, and records
 * each service's installation state in the configuration store and the registry. Installation
 * loads the certificate, first stores every service as InstallationFailed, then removes previously
 * bound certificates, provisions each service and stores the real states. It then writes the
 * registry and sends a notification with the Https protocol. Generation and renewal hand the work
 * to the certificate generator and only log and wrap failures. Removal reverses installation using
 * the stored thumbprint. Every per-service loop skips a service whose provisioning adapter cannot
 * be obtained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;

namespace Beldanix.Engine
{
    public class BeldanixEngineCertificateCommand : IBeldanixCertificateCommand
    {
        private readonly ICdsNotification cdsNotification;
        private readonly IBeldanixCertificateGenerator certificateGenerator;
        private readonly ICertificateProvisioningProvider certificateProvisioningProvider;
        private readonly IBeldanixEngineGetConfigurationCommand engineGetConfigurationCommand;
        private readonly IBeldanixEngineSetConfigurationCommand engineSetConfigurationCommand;
        /// <summary>
        /// Events written through eventLogger carry the extra EventLog=true property, which lets
        /// them be told apart from plain diagnostic output; logger is used for verbose traces and
        /// the deprovisioning error.
        /// </summary>
        private readonly ILogger eventLogger;
        private readonly ILogger logger;
        private readonly IWindowsApi windowsApi;

        public BeldanixEngineCertificateCommand(
            ILogger logger,
            IBeldanixEngineGetConfigurationCommand engineGetConfigurationCommand,
            IBeldanixEngineSetConfigurationCommand engineSetConfigurationCommand,
            IBeldanixCertificateGenerator certificateGenerator,
            ICertificateProvisioningProvider certificateProvisioningProvider, IWindowsApi windowsApi,
            ICdsNotification cdsNotification)
        {
            this.logger = logger;
            // Serilog's ForContext returns a new logger that attaches the property to each event,
            // so the stored logger itself stays unchanged.
            eventLogger = logger.ForContext("EventLog", true);
            this.engineGetConfigurationCommand = engineGetConfigurationCommand;
            this.engineSetConfigurationCommand = engineSetConfigurationCommand;
            this.certificateGenerator = certificateGenerator;
            this.certificateProvisioningProvider = certificateProvisioningProvider;
            this.windowsApi = windowsApi;
            this.cdsNotification = cdsNotification;
        }

        public Task<Result<CertificateInfo>> InstallCertificateAsync(
            System.IO.FileInfo certificateFilePath,
            System.Security.SecureString certificateFilePassword,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // Because the token is also passed to Task.Run, an already cancelled token cancels the
            // task before the lambda starts.
            return Task.Run(async () =>
            {
                logger.Verbose("InstallCertificateAsync: {certificateFilePath}", certificateFilePath);

                #region Install Certificate

                var getCertificateResult =
                    windowsApi.GetCertificateFromFile(certificateFilePath, certificateFilePassword);
                if (getCertificateResult.IsFailed)
                {
                    eventLogger.Error("Load certificate from {path} failed with: {errorMessage}", certificateFilePath,
                        getCertificateResult.Errors.FirstOrDefault()?.Message);
                    return getCertificateResult.ToResult().WithError(new BeldanixError(ErrorCode.InstallCertificateFailed,
                        "Load certificate failed"));
                }

                var certificate = getCertificateResult.Value;
                // A certificate without a private key cannot be bound to a service, so it is
                // rejected before any configuration is written.
                if (!certificate.HasPrivateKey)
                {
                    eventLogger.Error("Certificate validation failed with: Private key not found", certificateFilePath,
                        getCertificateResult.Errors.FirstOrDefault()?.Message);
                    return getCertificateResult.ToResult().WithError(new BeldanixError(ErrorCode.InstallCertificateFailed,
                        "Certificate validation failed"));
                }

                // Store location and name are recorded as the fixed pair LocalMachine and My, not
                // read from the loaded certificate.
                var certificateInfo = new CertificateInfo
                {
                    Issuer = certificate.Issuer,
                    Name = certificate.FriendlyName,
                    Thumbprint = certificate.Thumbprint,
                    ValidUntil = certificate.NotAfter,
                    StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine,
                    StoreName = System.Security.Cryptography.X509Certificates.StoreName.My,
                    InstallationStates = new Dictionary<string, InstallationState>()
                };

                var services = certificateProvisioningProvider.GetServices();
                // Every service starts as InstallationFailed, so the info saved next reports
                // failure for all of them until the provisioned states replace it. If the method
                // stops after that save, the stored states stay pessimistic. Add throws if two
                // services share the same ToString() key.
                foreach (var pbxService in services)
                {
                    certificateInfo.InstallationStates.Add(pbxService.ToString(),
                        InstallationState.InstallationFailed);
                }

                var setCertificateInfoResult =
                    await engineSetConfigurationCommand.SetCertificateInfoAsync(certificateInfo, progress,
                        cancellationToken).ConfigureAwait(false);
                if (setCertificateInfoResult.IsFailed)
                {
                    return setCertificateInfoResult.WithError(new BeldanixError(ErrorCode.InstallCertificateFailed,
                        "Could not initialize certificate info"));
                }

                // This must run before provisioning, because it reads the thumbprint each service
                // has bound now. After provisioning, it would read the new thumbprint and remove
                // nothing.
                await CleanupOldCertificates(services, certificate.Thumbprint, progress, cancellationToken)
                    .ConfigureAwait(false);
                // The provisioned dictionary replaces the pre-filled one, so a service skipped
                // during provisioning for lack of an adapter has no entry at all in what is saved
                // next.
                certificateInfo.InstallationStates = await ProvisionServices(services, certificate, progress,
                        cancellationToken)
                    .ConfigureAwait(false);

                var setCertificateResult =
                    await engineSetConfigurationCommand.SetCertificateInfoAsync(certificateInfo, progress,
                        cancellationToken);
                if (setCertificateResult.IsFailed)
                {
                    return setCertificateResult.WithError(new BeldanixError(ErrorCode.InstallCertificateFailed,
                        "Could not update certificate info"));
                }

                // The registry gets the same thumbprint and states that were just saved, so
                // configuration and registry agree after a successful run.
                var registryResult = windowsApi.WriteCertThumbprintToRegistry(certificate.Thumbprint,
                    certificateInfo.InstallationStates);
                if (registryResult.IsFailed)
                {
                    return registryResult.WithError(new BeldanixError(ErrorCode.InstallCertificateFailed,
                        "Could not write certificate thumbprint to registry."));
                }

                // The Https notification carries the final states. Its outcome does not affect the
                // returned result.
                await cdsNotification.NotifyChangesAsync(DcfProvisioningProtocol.Https,
                    certificateInfo.InstallationStates, progress, cancellationToken).ConfigureAwait(false);

                return Result.Ok(certificateInfo);

                #endregion
            }, cancellationToken);
        }

        public Task<Result> GenerateAndInstallCertificateAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("GenerateAndInstallCertificateAsync");

                // Progress is passed as null here, so the configuration read reports no progress.
                var configResult =
                    await engineGetConfigurationCommand.GetConfigurationAsync(null, cancellationToken);

                if (configResult.IsFailed)
                {
                    return configResult.ToResult().WithError(new BeldanixError(ErrorCode.GenerateAndInstallCertificateFailed,
                        "Could not get beldanix configuration."));
                }

                // The server name and the LetsEncrypt email address from the configuration are the
                // only inputs the generator receives apart from progress and token.
                var serverName = configResult.Value.Servername;
                var emailAddress = configResult.Value.LetsEncryptEmailAddress;

                var generateCertResult = await certificateGenerator
                    .GenerateAndInstallCertificate(serverName, emailAddress, progress, cancellationToken)
                    .ConfigureAwait(false);


                // On success a fresh Result.Ok() is returned, so nothing from the generator's
                // result reaches the caller.
                if (generateCertResult.IsSuccess)
                {
                    return Result.Ok();
                }

                eventLogger.Error("Certificate generation/installation failed with: {errorMessage}",
                    generateCertResult.Errors.FirstOrDefault()?.Message);
                return generateCertResult.WithError(new BeldanixError(ErrorCode.GenerateAndInstallCertificateFailed,
                    "Certificate generation/installation failed."));
            }, cancellationToken);
        }

        /// <summary>
        /// Delegates renewal to the generator. On failure it logs to the event log and adds
        /// RenewCertificateFailed to the generator's errors.
        /// </summary>
        public Task<Result> RenewCertificateAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("RenewCertificateAsync");

                var renewResult = await certificateGenerator.RenewCertificate(progress, cancellationToken)
                    .ConfigureAwait(false);
                if (renewResult.IsSuccess)
                {
                    return Result.Ok();
                }

                eventLogger.Error("Certificate renewal failed with: {errorMessage}",
                    renewResult.Errors.FirstOrDefault()?.Message);
                return renewResult.WithError(new BeldanixError(ErrorCode.RenewCertificateFailed,
                    "Certificate renewal failed"));
            }, cancellationToken);
        }

        /// <summary>
        /// Notifies other components first, while the stored states still describe what is
        /// installed. It then deprovisions with the stored thumbprint and clears the configuration
        /// and registry. Only a failed read or a failed clearing of the configuration or registry
        /// fails the result.
        /// </summary>
        public Task<Result> RemoveCertificateAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("RemoveCertificateAsync");

                var getCertificateInfoResult = await engineGetConfigurationCommand
                    .GetCertificateInfoAsync(progress, cancellationToken).ConfigureAwait(false);
                if (getCertificateInfoResult.IsFailed)
                {
                    return getCertificateInfoResult.ToResult().WithError(new BeldanixError(
                        ErrorCode.RemoveCertificateFailed, "Could not get certificate info"));
                }

                // Running this before deprovisioning means the notification still uses the states
                // of the certificate that is about to be removed.
                await cdsNotification.NotifyChangesAsync(DcfProvisioningProtocol.Http,
                    getCertificateInfoResult.Value.InstallationStates, progress, cancellationToken);

                var services = certificateProvisioningProvider.GetServices();
                await DeprovisionServices(services, getCertificateInfoResult.Value.Thumbprint, progress,
                    cancellationToken).ConfigureAwait(false);

                var removeCertificateInfoResult = await engineSetConfigurationCommand.RemoveBeldanixCertificateInfoAsync(progress, cancellationToken)
                    .ConfigureAwait(false);

                // The registry is cleared even when clearing the configuration failed, because
                // both calls run before either result is checked. Merge then collects the errors
                // of both.
                var removeRegistryResult = windowsApi.RemoveRegistryEntries();

                var clearResult = Result.Merge(removeCertificateInfoResult, removeRegistryResult);
                if (clearResult.IsFailed)
                {
                    return clearResult.WithError(new BeldanixError(ErrorCode.RemoveCertificateFailed,
                        "Could not clear certificate info or registry entries"));
                }

                return Result.Ok();
            }, cancellationToken);
        }

        /// <summary>
        /// Unlike the other public methods this runs synchronously on the caller's thread and reads
        /// only the file, leaving configuration, registry and services untouched.
        /// </summary>
        public Result<CertificateInfo> GetCertificateInfoFromFile(System.IO.FileInfo certificateFilePath,
            System.Security.SecureString certificateFilePassword)
        {
            logger.Verbose("GetCertificateInfoFromFile");

            var result = windowsApi.GetCertificateInfoFromFile(certificateFilePath, certificateFilePassword);
            if (result.IsFailed)
            {
                return result.ToResult().WithError(new BeldanixError(ErrorCode.GetCertificateInfoFromFileFailed,
                    "Get certificate info failed."));
            }

            return result;
        }

        /// <summary>
        /// For each service with an adapter, reads the certificate thumbprint bound to it now and
        /// removes that certificate from the store unless it is the one being installed. Removal
        /// runs once for each service, so two services bound to the same old certificate each
        /// request its removal. A removal's outcome does not stop the loop.
        /// </summary>
        private Task CleanupOldCertificates(ICollection<IpPbxServices> services, string newCertThumbprint,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("CleanupOldCertificates");

                foreach (var pbxService in services)
                {
                    var result = certificateProvisioningProvider.GetCertificateProvisioningAdapter(pbxService);
                    if (result.IsFailed)
                    {
                        continue;
                    }

                    var provisioningAdapter = result.Value;
                    var oldCertThumbprintResult =
                        await provisioningAdapter.GetProvisionedCertificateThumbprintAsync(progress,
                            cancellationToken);
                    // A service with no certificate bound yet has no old certificate to remove.
                    if (oldCertThumbprintResult.IsFailed)
                    {
                        continue;
                    }

                    var oldCertThumbprint = oldCertThumbprintResult.Value;

                    // The comparison ignores case, so thumbprints "AB12" and "ab12" count as the
                    // same certificate and it is kept.
                    if (newCertThumbprint.Equals(oldCertThumbprint, StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Verbose(
                            "New thumbprint equals currently bound thumbprint -> do not delete certificate with thumbprint {thumbprint} from windows cert store",
                            oldCertThumbprint);
                        continue;
                    }

                    await provisioningAdapter.RemoveCertificateFromStore(oldCertThumbprintResult.Value, progress,
                        cancellationToken).ConfigureAwait(false);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Builds a fresh state map with one entry per service whose adapter was found. A failed
        /// provisioning maps to InstallationFailed, and a success maps to the state the adapter
        /// reports, for example Installed or NotInstalled. The indexer assignment overwrites a
        /// repeated key instead of throwing.
        /// </summary>
        private Task<Dictionary<string, InstallationState>> ProvisionServices(ICollection<IpPbxServices> services,
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("ProvisionServices");

                var installationStates = new Dictionary<string, InstallationState>();
                foreach (var ipPbxService in services)
                {
                    var result = certificateProvisioningProvider.GetCertificateProvisioningAdapter(ipPbxService);
                    if (result.IsFailed)
                    {
                        continue;
                    }

                    var provisioningAdapter = result.Value;
                    var provisioningResult =
                        await provisioningAdapter.ProvisionAsync(certificate, progress, cancellationToken)
                            .ConfigureAwait(false);

                    // The event-log entry is written before the state is mapped, so each
                    // provisioned service gets one log entry whether it succeeded or not.
                    HandleProvisioningResult(provisioningResult, ipPbxService);

                    var installationState = provisioningResult.IsFailed
                        ? InstallationState.InstallationFailed
                        : provisioningResult.Value;

                    installationStates[ipPbxService.ToString()] = installationState;
                }

                return installationStates;
            }, cancellationToken);
        }

        /// <summary>
        /// Deprovisions every service that has an adapter, using the thumbprint from stored
        /// configuration. A failure is only logged, and the remaining services are still processed.
        /// </summary>
        private Task DeprovisionServices(ICollection<IpPbxServices> services, string certificateThumbprint,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                logger.Verbose("DeprovisionServices");

                foreach (var ipPbxService in services)
                {
                    var result = certificateProvisioningProvider.GetCertificateProvisioningAdapter(ipPbxService);
                    if (result.IsFailed)
                    {
                        continue;
                    }

                    var provisioningAdapter = result.Value;
                    var deprovisioningResult =
                        await provisioningAdapter.DeprovisionAsync(certificateThumbprint, progress, cancellationToken)
                            .ConfigureAwait(false);
                    if (deprovisioningResult.IsFailed)
                    {
                        logger.Error(
                            "Failed to de-provision service {ipPbxService}. Manually interaction for this service might be necessary.",
                            ipPbxService);
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Turns one service's provisioning outcome into an event-log entry. Installed and
        /// NotInstalled are logged as information. InstallationFailed, an unlisted state value and
        /// a failed result are all logged as errors.
        /// </summary>
        private void HandleProvisioningResult(Result<InstallationState> provisioningResult,
            IpPbxServices ipPbxService)
        {
            logger.Verbose("HandleProvisioningResult");

            if (provisioningResult.IsSuccess)
            {
                switch (provisioningResult.Value)
                {
                    case InstallationState.Installed:
                        eventLogger.Information("Certificate for service '{ipPbxService}' successfully provisioned",
                            ipPbxService);
                        break;
                    case InstallationState.NotInstalled:
                        eventLogger.Information("Service '{ipPbxService}' not installed", ipPbxService);
                        break;
                    case InstallationState.InstallationFailed:
                        eventLogger.Error("Provisioning certificate for '{ipPbxService}' failed", ipPbxService);
                        break;
                    default:
                        eventLogger.Error("Unknown installation state for service '{ipPbxService}'", ipPbxService);
                        break;
                }
            }
            else
            {
                eventLogger.Error("Provisioning certificate for '{ipPbxService}' failed", ipPbxService);
            }
        }
    }
}
