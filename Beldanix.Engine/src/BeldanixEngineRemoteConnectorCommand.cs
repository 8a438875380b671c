/*
 * Validates and stores remote connector endpoint settings, switches remote connector access on and
 * off, and replaces the self-signed server certificate of the configuration data store. All
 * configuration reads and writes go through the injected IBeldanixConfiguration. Certificate
 * creation and registry reads go through IWindowsApi, and installation goes through a provisioning
 * adapter fetched from ICertificateProvisioningProvider. The stored TLS certificate mode ties the
 * parts together: it decides how strictly the authentication host is compared with the server
 * name, and whether certificate generation does anything at all. The endpoint hosts saved by
 * SetRemoteConnectorAccessAsync are read back later, both to allow enabling and to fill the
 * certificate's subject alternative name.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Beldanix.Utility;
using Serilog;

namespace Beldanix.Engine
{
    /// <summary>
    /// Command layer for remote connector access and self-signed server certificates. Every public
    /// method returns a FluentResults Result and never throws for an expected failure; each failure
    /// is wrapped in a BeldanixError carrying an ErrorCode.
    /// </summary>
    public class BeldanixEngineRemoteConnectorCommand : IBeldanixEngineRemoteConnectorCommand
    {
        private readonly ICertificateProvisioningProvider certificateProvisioningProvider;
        private readonly ILogger logger;
        private readonly IBeldanixConfiguration beldanixConfiguration;
        private readonly IWindowsApi windowsApi;

        public BeldanixEngineRemoteConnectorCommand(
            ILogger logger,
            IBeldanixConfiguration beldanixConfiguration,
            ICertificateProvisioningProvider certificateProvisioningProvider,
            IWindowsApi windowsApi)
        {
            this.logger = logger;
            this.beldanixConfiguration = beldanixConfiguration;
            this.certificateProvisioningProvider = certificateProvisioningProvider;
            this.windowsApi = windowsApi;
        }

        /// <summary>
        /// Reads the full configuration first because validation needs its TLS certificate mode and
        /// server name, and only settings that pass validation are written. A failed configuration
        /// read is reported as SetRemoteConnectorAccessFailed. A validation failure returns a fresh
        /// RemoteConnectorValidation error with no inner cause, and the specific reason is written
        /// to the log by the validator.
        /// </summary>
        public async Task<Result> SetRemoteConnectorAccessAsync(
            RemoteConnectorAccessInfo remoteConnectorAccessInfo,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("SetRemoteConnectorAccessAsync");

            var getConfigResult = await beldanixConfiguration.GetBeldanixConfigurationAsync(progress, cancellationToken);
            if (getConfigResult.IsFailed)
                return getConfigResult.ToResult().WithError(new BeldanixError(
                    ErrorCode.SetRemoteConnectorAccessFailed, "Get beldanix config failed"));

            if (!ValidateRemoteConnectorAccessSettings(remoteConnectorAccessInfo, getConfigResult.Value))
            {
                return Result.Fail(
                    new BeldanixError(ErrorCode.RemoteConnectorValidation,
                        "Validation error of RemoteConnector settings"));
            }

            var setResult =
                await beldanixConfiguration.SetRemoteConnectorAccessAsync(remoteConnectorAccessInfo, progress,
                    cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(new BeldanixError(
                    ErrorCode.SetRemoteConnectorAccessFailed, "Set RemoteConnector access failed"));

            logger.Information("RemoteConnector access parameters set successfully");
            return Result.Ok();
        }

        /// <summary>
        /// Enabling is refused unless both the authentication host and the connector host stored in
        /// the configuration are non-blank, so access settings must have been saved before this is
        /// called. The read failure and the blank-host case carry the same error code and message,
        /// and only the log line tells them apart.
        /// </summary>
        public async Task<Result> SetRemoteConnectorEnableAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("SetRemoteConnectorEnableAsync");

            var infoResult = await beldanixConfiguration.GetRemoteConnectorInfoAsync(progress, cancellationToken);
            if (infoResult.IsFailed)
                return infoResult.ToResult().WithError(new BeldanixError(
                    ErrorCode.SetRemoteConnectorEnableFailed, "Could not get remote connector config"));

            if (string.IsNullOrWhiteSpace(infoResult.Value.AuthenticationEndpointHost) ||
                string.IsNullOrWhiteSpace(infoResult.Value.ConnectorEndpointHost))
            {
                logger.Error("Cannot enable remote access without valid Authentication and RemoteConnector Server Hosts!");
                return Result.Fail(new BeldanixError(
                    ErrorCode.SetRemoteConnectorEnableFailed, "Could not get remote connector config"));
            }

            var setResult = await beldanixConfiguration.SetRemoteConnectorEnableAsync(progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(new BeldanixError(
                    ErrorCode.SetRemoteConnectorEnableFailed, "Set RemoteConnector enable failed"));

            logger.Information("Enabled RemoteConnector Access");
            return Result.Ok();
        }

        /// <summary>
        /// Disabling has no precondition: it neither reads nor checks the stored hosts before
        /// forwarding the call.
        /// </summary>
        public async Task<Result> SetRemoteConnectorDisableAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("SetRemoteConnectorDisableAsync");

            var setResult = await beldanixConfiguration.SetRemoteConnectorDisableAsync(progress, cancellationToken);
            if (setResult.IsFailed)
                return setResult.WithError(
                    new BeldanixError(ErrorCode.SetRemoteConnectorDisableFailed, "Set RemoteConnector disable failed"));

            logger.Information("Disabled RemoteConnector Access");
            return Result.Ok();
        }

        /// <summary>
        /// Does nothing but log and return success unless the stored TLS certificate mode is
        /// SelfSigned. In that mode it builds a certificate for the local host name, with the
        /// stored authentication host and a local IP address as alternative names, then swaps that
        /// certificate into the configuration data store. Each step ends the method with
        /// GenerateCdsSelfSignedCertificatesFailed when it fails. A failure at any step up to
        /// fetching the adapter leaves the existing certificate untouched.
        /// </summary>
        public async Task<Result> GenerateCdsSelfSignedCertificatesAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("GenerateCdsSelfSignedCertificatesAsync");

            var getBeldanixConfigurationResult = await beldanixConfiguration.GetBeldanixConfigurationAsync(progress, cancellationToken);
            if (getBeldanixConfigurationResult.IsFailed)
                return getBeldanixConfigurationResult.ToResult().WithError(new BeldanixError(
                    ErrorCode.GenerateCdsSelfSignedCertificatesFailed, "Get beldanix config failed"));

            if (getBeldanixConfigurationResult.IsSuccess &&
                getBeldanixConfigurationResult.Value.TlsCertificateMode == CertificateMode.SelfSigned)
            {
                logger.Information("Using self-signed certificates, generate a new one");

                var subjectNameResult = await DnsHelper.GetHostnameAsync(progress, cancellationToken);
                if (subjectNameResult.IsFailed)
                {
                    return subjectNameResult.ToResult().WithError(new BeldanixError(
                        ErrorCode.GenerateCdsSelfSignedCertificatesFailed,
                        "Could not get hostname to use for certificate's subject name."));
                }

                var buildSubjectAlternativeNamesResult = await BuildSubjectAlternativeNames(progress, cancellationToken);
                if (buildSubjectAlternativeNamesResult.IsFailed)
                {
                    return buildSubjectAlternativeNamesResult.ToResult().WithError(new BeldanixError(
                        ErrorCode.GenerateCdsSelfSignedCertificatesFailed,
                        "Could not get subject alternative names."));
                }

                // The name and address passed here may be an empty string and a null address,
                // because BuildSubjectAlternativeNames succeeds even when it finds neither.
                var certificateResult = windowsApi.GenerateSelfSignedCertificate(subjectNameResult.Value,
                    buildSubjectAlternativeNamesResult.Value.SubjectAlternativeName,
                    buildSubjectAlternativeNamesResult.Value.SubjectAlternativeIpAddress);
                if (certificateResult.IsFailed)
                {
                    return certificateResult.ToResult().WithError(new BeldanixError(
                        ErrorCode.GenerateCdsSelfSignedCertificatesFailed,
                        "Generating self-signed certificate failed"));
                }

                var cdsProvisioningAdapterResult =
                    certificateProvisioningProvider.GetCertificateProvisioningAdapter(IpPbxServices.ConfigDataStore);
                if (cdsProvisioningAdapterResult.IsFailed)
                {
                    return cdsProvisioningAdapterResult.ToResult().WithError(new BeldanixError(
                        ErrorCode.GenerateCdsSelfSignedCertificatesFailed,
                        "Could not get cds provisioning adapter"));
                }

                // If a thumbprint for an earlier certificate can be read and is not blank, that
                // certificate is removed from the store first; a failed or empty lookup just skips
                // removal. The result of the removal is not inspected, so provisioning of the new
                // certificate follows either way.
                var provisionedCertificateThumbprint = await cdsProvisioningAdapterResult.Value.GetProvisionedCertificateThumbprintAsync(progress, cancellationToken);
                if (provisionedCertificateThumbprint.IsSuccess && !string.IsNullOrWhiteSpace(provisionedCertificateThumbprint.Value))
                {
                    await cdsProvisioningAdapterResult.Value.RemoveCertificateFromStore(provisionedCertificateThumbprint.Value, progress, cancellationToken);
                }

                var provisioningResult = await cdsProvisioningAdapterResult.Value.ProvisionAsync(certificateResult.Value, progress, cancellationToken);
                if (provisioningResult.IsFailed)
                {
                    return provisioningResult.ToResult().WithError(new BeldanixError(
                        ErrorCode.GenerateCdsSelfSignedCertificatesFailed,
                        "Could not provision self signed cds certificate"));
                }
            }

            logger.Verbose("GenerateCdsSelfSignedCertificatesAsync done");
            return Result.Ok();
        }

        /// <summary>
        /// Succeeds unless the remote connector info cannot be read. The DNS name is the stored
        /// authentication host, or an empty string when that host is blank. The IP address comes
        /// from the registry if it holds a parseable address, and otherwise from
        /// DnsHelper.GetOwnIpAddressAsync. If that lookup also fails, the address stays null and no
        /// error is raised.
        /// </summary>
        private async Task<Result<CertificateSubjectAlternativeNames>> BuildSubjectAlternativeNames(
            IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("BuildSubjectAlternativeNames");

            var getRemoteConnectorInfoResult = await beldanixConfiguration.GetRemoteConnectorInfoAsync(progress, cancellationToken);
            if (getRemoteConnectorInfoResult.IsFailed)
                return getRemoteConnectorInfoResult.ToResult();

            string subjectAlternativeName = string.Empty;
            string authenticationEndpointHost = getRemoteConnectorInfoResult.Value.AuthenticationEndpointHost;
            if (!string.IsNullOrWhiteSpace(authenticationEndpointHost))
            {
                subjectAlternativeName = authenticationEndpointHost;
            }

            // The registry value takes precedence over the address from DnsHelper, and the DNS
            // lookup runs only when the registry yields nothing usable.
            IPAddress subjectAlternativeIpAddress = GetPreferredIpAddressFromRegistry();

            if (subjectAlternativeIpAddress == null)
            {
                var getIpAddressResult = await DnsHelper.GetOwnIpAddressAsync(progress, cancellationToken);
                if (getIpAddressResult.IsSuccess)
                {
                    subjectAlternativeIpAddress = getIpAddressResult.Value;
                }
            }

            logger.Verbose("SubjectAlternativeName: {SubjectAlternativeName}, SubjectAlternativeIpAddress: {SubjectAlternativeIpAddress}", subjectAlternativeName, subjectAlternativeIpAddress);

            return Result.Ok(new CertificateSubjectAlternativeNames
            {
                SubjectAlternativeName = subjectAlternativeName,
                SubjectAlternativeIpAddress = subjectAlternativeIpAddress
            });
        }

        /// <summary>
        /// Returns null for a failed read, a blank value, or text that IPAddress.Parse rejects, and
        /// only the last case is logged as an error. For example, a value that is not an address
        /// makes Parse throw; the catch logs the message and the method falls through to the final
        /// return null.
        /// </summary>
        private IPAddress GetPreferredIpAddressFromRegistry()
        {
            logger.Verbose("GetPreferredIpAddressFromRegistry");

            var ipAddressFromRegistryResult = windowsApi.ReadStringFromRegistry(@"General\CurrentVersion\Options", "LocalIpAddress");
            if (ipAddressFromRegistryResult.IsFailed || string.IsNullOrWhiteSpace(ipAddressFromRegistryResult.Value))
            {
                return null;
            }

            try
            {
                logger.Verbose("Try to parse ip address {IpAddressFromRegistry}", ipAddressFromRegistryResult.Value);

                return IPAddress.Parse(ipAddressFromRegistryResult.Value);
            }
            catch (Exception e)
            {
                logger.Error("Could not parse ip address {IpFromRegistry}. Failed with {ExMessage}",
                    ipAddressFromRegistryResult.Value, e.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns false at the first broken rule, after logging which one it was. The checks run
        /// in a fixed order: authentication host syntax, its match to Servername depending on TLS
        /// mode, connector host syntax, both ports, and finally endpoint distinctness.
        /// </summary>
        private bool ValidateRemoteConnectorAccessSettings(RemoteConnectorAccessInfo remoteConnectorAccessInfo,
            BeldanixConfiguration beldanixConfig)
        {
            logger.Verbose("ValidateRemoteConnectorAccessSettings");

            if (!ValidationHelper.IsValidHost(remoteConnectorAccessInfo.AuthenticationEndpointHost))
            {
                logger.Error("Not a valid Authentication Server Host!");
                return false;
            }

            // In SelfSigned mode the authentication host must equal the configured Servername,
            // ignoring case: with Servername "srv01", the host "SRV01" passes and "srv02" fails.
            // Modes other than SelfSigned and Manual skip any comparison with Servername.
            if (beldanixConfig.TlsCertificateMode == CertificateMode.SelfSigned &&
                !remoteConnectorAccessInfo.AuthenticationEndpointHost.Equals(beldanixConfig.Servername,
                    StringComparison.InvariantCultureIgnoreCase))
            {
                logger.Error("VelvodexWare certificate mode is self-signed -> You must use {Servername} as Authentication Server Host", beldanixConfig.Servername);
                return false;
            }

            // In Manual mode a differing host only produces a warning, and validation
            // continues.
            if (beldanixConfig.TlsCertificateMode == CertificateMode.Manual &&
                !remoteConnectorAccessInfo.AuthenticationEndpointHost.Equals(beldanixConfig.Servername,
                    StringComparison.InvariantCultureIgnoreCase))
            {
                logger.Warning("Remote Connector Authentication endpoint name {AuthenticationEndpoint} is different " +
                               "from {Servername}. This might or might not work depending " +
                               "on your network configuration and server TLS certificate. BELDANIX cannot validate it.",
                    remoteConnectorAccessInfo.AuthenticationEndpointHost,
                    beldanixConfig.Servername);
            }

            if (!ValidationHelper.IsValidHost(remoteConnectorAccessInfo.ConnectorEndpointHost))
            {
                logger.Error("Not a valid RemoteConnector Server Host!");
                return false;
            }

            if (!ValidationHelper.IsValidPort(remoteConnectorAccessInfo.AuthenticationEndpointPort))
            {
                logger.Error("Not a valid Authentication Server Port!");
                return false;
            }

            if (!ValidationHelper.IsValidPort(remoteConnectorAccessInfo.ConnectorEndpointPort))
            {
                logger.Error("Not a valid RemoteConnector Server Port!");
                return false;
            }

            // Two endpoints clash only if both host and port match, with the hosts compared
            // ignoring case. For example, "srv01" on 443 and "SRV01" on 443 are rejected, while
            // the same host on ports 443 and 8443 passes.
            if (remoteConnectorAccessInfo.AuthenticationEndpointHost.Equals(remoteConnectorAccessInfo.ConnectorEndpointHost,
                    StringComparison.InvariantCultureIgnoreCase) &&
                remoteConnectorAccessInfo.AuthenticationEndpointPort == remoteConnectorAccessInfo.ConnectorEndpointPort)
            {
                logger.Error("Endpoints with identical addresses and ports are not allowed!");
                return false;
            }

            return true;
        }
    }
}
