/*
 * Stands in for the validation service without keeping any state. Every validation call reports Ok
 * whatever data it receives. InitData and SetConfigurationCompleted only write an Information log
 * entry.
 */
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using System;
using System.Threading;

namespace Beldanix.Adapter.CDSAccess
{
    public class BeldanixValidationMock : IBeldanixValidation
    {
        private readonly ILogger logger;

        public BeldanixValidationMock(ILogger logger)
        {
            this.logger = logger;
        }

        public void InitData(ValidationData initialData,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            // Nothing is stored here, so the validation methods never report NotInitialized,
            // whether or not this was called.
            logger.Information("InitData not implemented");
        }


        public void SetConfigurationCompleted(bool completed)
        {
            logger.Information("SetConfigurationCompleted not implemented");
        }

        /// <summary>
        /// Ok is returned even where the real checks would give RunConfigWizard or
        /// CertificateNotInstalled, for example in Unknown mode or with no thumbprint.
        /// </summary>
        public Result<BeldanixValidationResult> ValidateBeldanixConfig(ValidationData currentDataFromDb)
        {
            return Result.Ok(BeldanixValidationResult.Ok);
        }

        /// <summary>
        /// Ok is returned whatever the remote access and authentication host settings are.
        /// </summary>
        public Result<RemoteConnectorValidationResult> ValidateRemoteConnectorConfig(ValidationData currentDataFromDb)
        {
            return Result.Ok(RemoteConnectorValidationResult.Ok);
        }

        public Result<BeldanixFqdnValidationResult> PreValidateFqdn(string fqdn,
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            // Ok is reported for any name, including null.
            return Result.Ok(BeldanixFqdnValidationResult.Ok);
        }
    }
}
