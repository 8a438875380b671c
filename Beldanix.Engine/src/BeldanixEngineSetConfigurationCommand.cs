/*
 * Passes single configuration changes and removals from the engine to IBeldanixConfiguration, one
 * call per method, with no validation and no state beyond the two injected references. On failure,
 * the result from the configuration is returned with a coded BeldanixError appended after its own
 * errors, so the underlying cause stays first. On success a fresh Result.Ok is returned, which
 * drops any success reasons the configuration attached. The methods do not depend on each other
 * and can be called in any order.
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
    /// Thin wrapper over IBeldanixConfiguration. Each setter forwards its arguments unchanged and
    /// attaches its own error code on failure.
    /// </summary>
    public class BeldanixEngineSetConfigurationCommand : IBeldanixEngineSetConfigurationCommand
    {
        private readonly ILogger logger;
        private readonly IBeldanixConfiguration beldanixConfiguration;

        public BeldanixEngineSetConfigurationCommand(ILogger logger, IBeldanixConfiguration beldanixConfiguration)
        {
            this.logger = logger;
            this.beldanixConfiguration = beldanixConfiguration;
        }

        public async Task<Result> SetServernameModeAsync(ServernameMode mode, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // The mode is only logged and forwarded; whether it is a defined ServernameMode value
            // is left to the configuration.
            logger.Verbose("Set servername mode {mode}", mode);

            var setResult = await beldanixConfiguration.SetServernameModeAsync(mode, progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(
                    new BeldanixError(ErrorCode.SetServernameModeFailed, "SetServernameMode failed"));

            logger.Verbose("Set servername mode task done");
            return Result.Ok();
        }

        public async Task<Result> SetTlsModeAsync(CertificateMode certificateMode, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("Set tls mode {certificateMode}", certificateMode);

            // The remote connector command branches on the TlsCertificateMode it reads from
            // GetBeldanixConfigurationAsync and treats SelfSigned and Manual specially.
            var setResult = await beldanixConfiguration.SetTlsCertificateModeAsync(certificateMode, progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(new BeldanixError(ErrorCode.SetTlsModeFailed, "SetTlsMode failed"));

            logger.Verbose("Set tls mode done");
            return Result.Ok();
        }

        public async Task<Result> SetDnsInfoAsync(string servername, string ipAddress, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // Unlike its neighbours, this method logs at Information level, so the servername and
            // IP address appear in logs even without verbose output. The IP address stays a string
            // and is not parsed here, and this code does not reject null or blank values.
            logger.Information("SetDnsInfoAsync {servername} {ipAddress}", servername, ipAddress);
            var setResult = await beldanixConfiguration.SetDnsInfoAsync(servername, ipAddress, progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(new BeldanixError(ErrorCode.SetDnsInfoFailed, "SetDnsInfo failed"));
            logger.Verbose("SetDnsInfoAsync done");
            return Result.Ok();
        }

        public async Task<Result> SetLetsEncryptEmailAsync(string emailAddress, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // The address is logged at Verbose level and forwarded without any format check.
            logger.Verbose("SetLetsEncryptEmail {emailAddress}", emailAddress);

            var setResult = await beldanixConfiguration.SetLetsEncryptEmailAsync(emailAddress, progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(new BeldanixError(ErrorCode.SetLetsEncryptEmailFailed, "SetLetsEncryptEmail failed"));

            logger.Verbose("SetLetsEncryptEmail done");
            return Result.Ok();
        }

        public async Task<Result> SetCertificateInfoAsync(CertificateInfo certificateInfo, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("SetCertificateInfoAsync");

            // A null certificateInfo is not caught here and is passed straight on.
            var setResult =
                await beldanixConfiguration.SetCertificateInfoAsync(certificateInfo, progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(new BeldanixError(ErrorCode.SetCertificateInfoFailed, "SetCertificateInfo failed"));

            logger.Verbose("SetCertificateInfo done");
            return Result.Ok();
        }

        /// <summary>
        /// RemoveBeldanixConfigurationAsync and RemoveBeldanixCertificateInfoAsync each wrap exactly one
        /// configuration call. Neither one calls the other.
        /// </summary>
        public async Task<Result> RemoveBeldanixConfigurationAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("RemoveBeldanixConfigurationAsync");

            var removeResult = await beldanixConfiguration.RemoveBeldanixConfigurationAsync(progress, cancellationToken);
            if (removeResult.IsFailed)
                return removeResult.WithError(new BeldanixError(ErrorCode.RemoveBeldanixConfigurationFailed,
                    "RemoveBeldanixConfiguration failed"));

            logger.Verbose("RemoveBeldanixConfigurationAsync done");
            return Result.Ok();
        }

        public async Task<Result> RemoveBeldanixCertificateInfoAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("RemoveBeldanixCertificateInfoAsync");

            var removeResult = await beldanixConfiguration.RemoveBeldanixCertificateInfoAsync(progress, cancellationToken);
            if (removeResult.IsFailed)
                return removeResult.WithError(new BeldanixError(ErrorCode.RemoveBeldanixCertificateInfoFailed,
                    "RemoveBeldanixCertificateInfo failed"));

            logger.Verbose("RemoveBeldanixCertificateInfoAsync done");
            return Result.Ok();
        }

        /// <summary>
        /// The base URL is forwarded as given. A failure is reported under
        /// ErrorCode.RemoveBeldanixCertificateInfoFailed.
        /// </summary>
        public async Task<Result> SetSccUrlAsync(string sccBaseUrl, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("SetSccUrlAsync");

            // This method does no check before the call, so a null or empty sccBaseUrl reaches the
            // configuration unchanged.
            var setResult = await beldanixConfiguration.SetControlCenterConfiguration(sccBaseUrl, progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(new BeldanixError(ErrorCode.RemoveBeldanixCertificateInfoFailed, "SetSccUrlAsync failed"));

            logger.Verbose("SetSccUrlAsync done");
            return Result.Ok();
        }
    }
}
