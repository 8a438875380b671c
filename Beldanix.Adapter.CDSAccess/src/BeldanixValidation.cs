/*
 * Checks the configuration and certificate currently stored against a snapshot that InitData
 * captures once, and turns the differences into validation outcomes. ValidateBeldanixConfig and
 * PreValidateFqdn return NotInitialized until InitData has run. After that they compare against
 * the first snapshot, because later InitData calls are ignored. SetConfigurationCompleted sets a
 * flag that makes ValidateBeldanixConfig answer Ok. ValidateRemoteConnectorConfig reads only the
 * current data. Every string comparison here ignores case.
 */
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using System;
using System.Threading;
using static Beldanix.Contracts.Models.CertificateMode;

namespace Beldanix.Adapter.CDSAccess
{
    public class BeldanixValidation : IBeldanixValidation
    {
        private readonly ILogger logger;
        /// <summary>
        /// Set by SetConfigurationCompleted and cleared by the first InitData. It is checked before
        /// the Unknown mode, so a completed configuration in Unknown mode yields Ok, not
        /// RunConfigWizard.
        /// </summary>
        private bool configurationCompleted;
        /// <summary>
        /// Snapshot of the first InitData. It stays null until then and is read by
        /// CertificateChanged to compare thumbprints.
        /// </summary>
        private CertificateInfo initialCertificateInfo;

        /// <summary>
        /// Guards every method that reads the snapshot fields. Once true it never goes back to
        /// false, so the snapshot cannot be replaced.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Snapshot of the first InitData. Its Servername is the reference name used by
        /// PreValidateFqdn and FqdnChanged.
        /// </summary>
        private BeldanixConfiguration initialBeldanixConfig;

        public BeldanixValidation(ILogger logger)
        {
            this.logger = logger;
            initialBeldanixConfig = null;
            initialCertificateInfo = null;
            initialized = false;
            configurationCompleted = false;
        }

        public void InitData(ValidationData initialData,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            // A repeated call changes nothing: neither the snapshot nor the completed flag is
            // touched.
            if (initialized)
            {
                logger.Verbose("Validation data already initialized");
                return;
            }

            logger.Verbose("InitData");
            initialBeldanixConfig = initialData.BeldanixConfiguration;
            initialCertificateInfo = initialData.CertificateInfo;

            initialized = true;
            // A fresh snapshot starts as not completed, so the certificate and name checks apply
            // until SetConfigurationCompleted(true) is called.
            configurationCompleted = false;
        }

        public void SetConfigurationCompleted(bool completed)
        {
            configurationCompleted = completed;
        }

        public Result<BeldanixValidationResult> ValidateBeldanixConfig(ValidationData currentDataFromDb)
        {
            logger.Verbose("ValidateBeldanixConfig");
            if (!initialized)
            {
                logger.Warning("Initial validation data not initialized -> cannot validate current data!");
                return Result.Ok(BeldanixValidationResult.NotInitialized);
            }

            // The order of the checks decides the result. Self-signed wins over everything else,
            // then the completed flag, then Unknown mode, and only then the certificate chain.
            if (currentDataFromDb.BeldanixConfiguration.TlsCertificateMode == SelfSigned)
            {
                logger.Verbose("Current tls mode is self-signed -> no validation necessary");
                return Result.Ok(BeldanixValidationResult.Ok);
            }

            if (configurationCompleted)
            {
                logger.Verbose("Configuration is completed -> no validation necessary");
                return Result.Ok(BeldanixValidationResult.Ok);
            }

            if (currentDataFromDb.BeldanixConfiguration.TlsCertificateMode == Unknown)
            {
                logger.Verbose("Current tls mode is unknown -> please run the VelvodexWare Configuration Wizard");
                return Result.Ok(BeldanixValidationResult.RunConfigWizard);
            }

            // CheckCertificateForCurrentFqdn only ever returns Ok, so the failure branch below is
            // never reached.
            var certificateValidationResult = CheckCertificateForCurrentFqdn(currentDataFromDb);
            if (certificateValidationResult.IsSuccess)
            {
                return Result.Ok(certificateValidationResult.Value);
            }

            logger.Error("Unexpected error which should never occur");
            return Result.Fail("Unexpected error which should never occur");
        }

        public Result<RemoteConnectorValidationResult> ValidateRemoteConnectorConfig(
            ValidationData currentDataFromDb)
        {
            logger.Verbose("ValidateRemoteConnectorConfig");
            // Unlike ValidateBeldanixConfig, this does not require InitData, because it reads only the
            // current data.
            if (currentDataFromDb.BeldanixConfiguration.TlsCertificateMode == SelfSigned)
            {
                logger.Verbose("Certificate mode is self-signed -> no Remote Connector re-configuration necessary.");
                return Result.Ok(RemoteConnectorValidationResult.Ok);
            }

            // Example: Servername "SRV01" and authentication host "srv01" give Ok even when remote
            // access is enabled, because the comparison ignores case.
            if (IsFqdnUsedForAuthenticationHost(currentDataFromDb))
            {
                logger.Verbose("Fqdn is used for authentication host");
                return Result.Ok(RemoteConnectorValidationResult.Ok);
            }

            // Once the name check has failed, the outcome depends only on EnableRemoteAccess:
            // ConfigureRc when it is enabled, ConfigureRcLater otherwise.
            if (IsRemoteConnectorEnabled(currentDataFromDb))
            {
                logger.Verbose("Remote connector is enabled -> RC Authentication host must be configured correctly.");
                return Result.Ok(RemoteConnectorValidationResult.ConfigureRc);
            }

            logger.Verbose("Remote connector is disabled -> " +
                           "RC Authentication host must be configured correctly before RC is being used.");
            return Result.Ok(RemoteConnectorValidationResult.ConfigureRcLater);
        }

        public Result<BeldanixFqdnValidationResult> PreValidateFqdn(string fqdn,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("PreValidateFqdn");
            // Without a snapshot the result is NotInitialized rather than a failed Result, so
            // callers must inspect the value.
            if (!initialized)
            {
                logger.Warning("Validation data not initialized -> cannot validate FQDN!");
                return Result.Ok(BeldanixFqdnValidationResult.NotInitialized);
            }

            // In PublicIpAddress mode any fqdn passes without comparison. The mode is read from
            // the snapshot, not from the current data.
            if (initialBeldanixConfig.ServernameMode == ServernameMode.PublicIpAddress)
            {
                return Result.Ok(BeldanixFqdnValidationResult.Ok);
            }

            // Example: a snapshot name "SRV01" with fqdn "srv01" gives Ok, while fqdn "SRV02"
            // gives FqdnChanged.
            if (initialBeldanixConfig.Servername.Equals(fqdn, StringComparison.InvariantCultureIgnoreCase))
            {
                return Result.Ok(BeldanixFqdnValidationResult.Ok);
            }
            return Result.Ok(BeldanixFqdnValidationResult.FqdnChanged);
        }

        private bool IsRemoteConnectorEnabled(ValidationData currentDataFromDb)
        {
            return currentDataFromDb.RemoteConnectorInfo.EnableRemoteAccess;
        }

        private bool IsFqdnUsedForAuthenticationHost(ValidationData currentDataFromDb)
        {
            return currentDataFromDb.BeldanixConfiguration.Servername.Equals(
                currentDataFromDb.RemoteConnectorInfo.AuthenticationEndpointHost,
                             StringComparison.InvariantCultureIgnoreCase);
        }

        private bool CertificateChanged(ValidationData currentDataFromDb)
        {
            // A null thumbprint is treated as empty on both sides, so two null thumbprints count
            // as unchanged.
            var initialThumbprint = initialCertificateInfo.Thumbprint ?? String.Empty;
            var currentThumbprint = currentDataFromDb.CertificateInfo.Thumbprint ?? String.Empty;
            
            return !initialThumbprint.Equals(currentThumbprint, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The checks run in a fixed order. Example: a new thumbprint together with a new server
        /// name yields ConfigurationNotCompleted, because the certificate check comes before the
        /// name check.
        /// </summary>
        private Result<BeldanixValidationResult> CheckCertificateForCurrentFqdn(ValidationData currentDataFromDb)
        {
            logger.Verbose("CheckCertificateForCurrentFqdn");
            if (!IsCertificateInstalled(currentDataFromDb))
            {
                logger.Verbose("No certificate installed -> you have to install a certificate");
                return Result.Ok(BeldanixValidationResult.CertificateNotInstalled);
            }

            if (CertificateChanged(currentDataFromDb))
            {
                logger.Verbose("Certificate has changed -> you have to continue the configuration");
                return Result.Ok(BeldanixValidationResult.ConfigurationNotCompleted);
            }

            if (FqdnChanged(currentDataFromDb))
            {
                logger.Verbose("Fqdn has changed -> you have to continue the configuration");
                return Result.Ok(BeldanixValidationResult.FqdnChanged);
            }
            return Result.Ok(BeldanixValidationResult.Ok);
        }

        private bool IsCertificateInstalled(ValidationData currentDataFromDb)
        {
            // A thumbprint that is only whitespace counts as not installed, so CertificateChanged
            // only sees current thumbprints with content.
            return !string.IsNullOrWhiteSpace(currentDataFromDb.CertificateInfo.Thumbprint); 
        }

        private bool FqdnChanged(ValidationData currentDataFromDb)
        {
            // Compares the snapshot name with the current stored name, not with a name supplied by
            // the caller as PreValidateFqdn does.
            return !initialBeldanixConfig.Servername.Equals(
                currentDataFromDb.BeldanixConfiguration.Servername, 
                StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
