/*
 * Sits between callers and a validation component. Each full check first loads the configuration,
 * the certificate info and the remote connector info, in that order, bundles them, hands the
 * bundle to the validator and maps the validator's enum outcome onto a Result carrying a specific
 * ErrorCode. InitData loads the same bundle and passes it to the validator's own InitData, and the
 * NotInitialized outcomes report when the validator holds no data. Nothing is cached here, so
 * every call reloads all three parts. FQDN pre-validation and SetConfigurationCompleted go
 * straight to the validator without loading anything.
 */
namespace Beldanix.Engine {
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using FluentResults;
    using Serilog;
    using global::Beldanix.Contracts.Interfaces;
    using global::Beldanix.Contracts.Models;

    public class BeldanixEngineValidationCommand : IBeldanixEngineValidationCommand {
        private readonly IBeldanixEngineGetConfigurationCommand getConfigurationCommand;
        private readonly ILogger logger;
        private readonly IBeldanixValidation beldanixValidation;

        public BeldanixEngineValidationCommand(
            ILogger logger, IBeldanixEngineGetConfigurationCommand getConfigurationCommand, IBeldanixValidation beldanixValidation) {
            this.logger = logger;
            this.getConfigurationCommand = getConfigurationCommand;
            this.beldanixValidation = beldanixValidation;
        }

        /// <summary>
        /// A load failure is returned before the validator sees anything, so partial data is never
        /// handed over.
        /// </summary>
        public async Task<Result> InitData(IProgress<int> progress, CancellationToken cancellationToken) {
            var associatedData = await this.GetValidationData(progress, cancellationToken);
            if (associatedData.IsFailed) {
                return associatedData.ToResult();
            }

            // Once the bundle loads, the method returns Ok after handing it over with the same
            // progress and token.
            this.beldanixValidation.InitData(associatedData.Value, progress, cancellationToken);
            return Result.Ok();
        }

        public async Task<Result> ValidateBeldanixConfig(IProgress<int> progress, CancellationToken cancellationToken) {
            var associatedData = await this.GetValidationData(progress, cancellationToken);
            if (associatedData.IsFailed) {
                return associatedData.ToResult();
            }

            // Only the loading is awaited; the validator call itself is synchronous.
            var validationResult = this.beldanixValidation.ValidateBeldanixConfig(associatedData.Value);
            return HandleBeldanixValidationResult(validationResult);
        }

        public async Task<Result> ValidateRemoteConnectorConfig(IProgress<int> progress, CancellationToken cancellationToken) {
            var associatedData = await this.GetValidationData(progress, cancellationToken);
            if (associatedData.IsFailed) {
                return associatedData.ToResult();
            }

            var validationResult = this.beldanixValidation.ValidateRemoteConnectorConfig(associatedData.Value);
            return HandleRemoteConnectorValidationResult(validationResult);
        }

        public async Task<Result<bool>> IsValidMode(IProgress<int> progress, CancellationToken cancellationToken) {
            var result = await this.getConfigurationCommand.GetConfigurationAsync(progress, cancellationToken);
            if (result.IsFailed) {
                // This failure carries a plain message and no ErrorCode, so callers cannot match
                // it the way they match a BeldanixError.
                return Result.Fail("Could not get beldanix configuration");
            }

            // Every mode except VelvodexOnNoIncoming counts as valid. A failed configuration load
            // is reported as a failure, not as false.
            return Result.Ok(result.Value.TlsCertificateMode != CertificateMode.VelvodexOnNoIncoming);
        }

        /// <summary>
        /// Unlike the full checks, nothing is loaded first and the whole call runs synchronously on
        /// the given fqdn.
        /// </summary>
        public Result PreValidateFqdn(string fqdn, IProgress<int> progress, CancellationToken cancellationToken) {
            var validationResult = this.beldanixValidation.PreValidateFqdn(fqdn, progress, cancellationToken);
            return HandleFqdnValidationResult(validationResult);
        }

        /// <summary>
        /// Forwarded to the validator as is; its effect on later outcomes such as
        /// ConfigurationNotCompleted lies in the validator.
        /// </summary>
        public void SetConfigurationCompleted(bool completed) {
            this.beldanixValidation.SetConfigurationCompleted(completed);
        }

        /// <summary>
        /// Each non-Ok outcome gets its own ErrorCode so a caller can choose the next step. A
        /// failed validator call becomes ValidationCommandFailedUnexpectedly, and the validator's
        /// own errors are not carried over. An enum value with no case falls through to Ok, exactly
        /// like the Ok case.
        /// </summary>
        private static Result HandleBeldanixValidationResult(Result<BeldanixValidationResult> validationResult) {
            if (validationResult.IsFailed) {
                return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandFailedUnexpectedly, "Unexpected error in data validation"));
            }

            switch (validationResult.Value) {
                case BeldanixValidationResult.NotInitialized:
                    return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandDataNotInitialized, "Validation data is not initialized"));
                case BeldanixValidationResult.ConfigurationNotCompleted:
                    return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandConfigurationNotCompleted, "Something crucial has changed -> you should continue the configuration"));
                case BeldanixValidationResult.FqdnChanged:
                    return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandFqdnChanged, "Fqdn has changed -> you should continue the configuration"));
                case BeldanixValidationResult.CertificateNotInstalled:
                    return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandCertificateNotInstalled, "No certificate installed -> you should install a certificate"));
                case BeldanixValidationResult.RunConfigWizard:
                    return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandRunConfigWizard, "Current tls mode is unknown -> please run the VelvodexWare Configuration Wizard"));
                case BeldanixValidationResult.Ok:
                    return Result.Ok();
                default:
                    return Result.Ok();
            }
        }

        /// <summary>
        /// Unlike the other handlers, an unknown FQDN outcome is a failure here. The
        /// NotInitialized and FqdnChanged cases use separate FqdnValidation error codes, so callers can
        /// tell FQDN pre-validation apart from the full configuration check.
        /// </summary>
        private static Result HandleFqdnValidationResult(Result<BeldanixFqdnValidationResult> validationResult) {
            if (validationResult.IsFailed) {
                return Result.Fail(new BeldanixError(ErrorCode.FqdnValidationFailedUnexpectedly, "Unexpected error in Fqdn validation"));
            }

            switch (validationResult.Value) {
                case BeldanixFqdnValidationResult.NotInitialized:
                    return Result.Fail(new BeldanixError(ErrorCode.FqdnValidationDataNotInitialized, "Validation data is not initialized"));
                case BeldanixFqdnValidationResult.FqdnChanged:
                    return Result.Fail(new BeldanixError(ErrorCode.FqdnValidationFqdnChanged, "Fqdn has changed -> you should continue the configuration"));
                case BeldanixFqdnValidationResult.Ok:
                    return Result.Ok();
                default:
                    return Result.Fail(new BeldanixError(ErrorCode.FqdnValidationFailedUnexpectedly, "Unexpected error in Fqdn validation"));
            }
        }

        /// <summary>
        /// Both non-Ok outcomes are failures, whether the connector is enabled (ConfigureRc) or
        /// disabled (ConfigureRcLater). A caller that wants to carry on with the connector off must
        /// therefore check for ValidationCommandConfigureRcLater rather than IsFailed. A validator
        /// failure reuses ValidationCommandFailedUnexpectedly, the same code as the configuration
        /// handler.
        /// </summary>
        private static Result HandleRemoteConnectorValidationResult(Result<RemoteConnectorValidationResult> validationResult) {
            if (validationResult.IsFailed) {
                return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandFailedUnexpectedly, "Unexpected error in data validation"));
            }

            switch (validationResult.Value) {
                case RemoteConnectorValidationResult.ConfigureRc:
                    return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandConfigureRc, "Remote connector is enabled -> RC Authentication host must be configured correctly."));
                case RemoteConnectorValidationResult.ConfigureRcLater:
                    return Result.Fail(new BeldanixError(ErrorCode.ValidationCommandConfigureRcLater, "Remote connector is disabled -> RC Authentication host must be configured correctly before RC is being used."));
                case RemoteConnectorValidationResult.Ok:
                    return Result.Ok();
                default:
                    // An outcome value with no case counts as valid here, as in the configuration
                    // handler.
                    return Result.Ok();
            }
        }

        /// <summary>
        /// Loading stops at the first failure; for example, a failed configuration load skips both
        /// the certificate and the remote connector queries. Each failure returns a plain message,
        /// and the underlying errors are dropped.
        /// </summary>
        private async Task<Result<ValidationData>> GetValidationData(IProgress<int> progress, CancellationToken cancellationToken) {
            var beldanixConfigResult = await this.getConfigurationCommand.GetConfigurationAsync(progress, cancellationToken);
            if (beldanixConfigResult.IsFailed) {
                return Result.Fail("Could not get beldanix config");
            }

            var beldanixCertificateInfo = await this.getConfigurationCommand.GetCertificateInfoAsync(progress, cancellationToken);
            if (beldanixCertificateInfo.IsFailed) {
                return Result.Fail("Could not get beldanix certificate info ");
            }

            var rcInfo = await this.getConfigurationCommand.GetRemoteConnectorInfoAsync(progress, cancellationToken);
            if (rcInfo.IsFailed) {
                return Result.Fail("Could not get remote connector info");
            }

            // All three parts are set together, so the validator always receives a complete bundle
            // whenever this returns Ok.
            return Result.Ok(new ValidationData { BeldanixConfiguration = beldanixConfigResult.Value, CertificateInfo = beldanixCertificateInfo.Value, RemoteConnectorInfo = rcInfo.Value });
        }
    }
}
