/*
 * Stands in for the configuration adapter without any server behind it. The constructor builds one
 * configuration object and one certificate object, and the matching Get methods hand back those
 * same instances on every call. Set, Remove and Add methods only write a Verbose log entry and
 * complete with a successful Result, so no call changes what a later Get returns. Each
 * asynchronous member runs on the thread pool through Task.Run with the caller's token, and none
 * of them reports progress.
 */
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CDSAccess
{
    /// <summary>
    /// Test double for IBeldanixConfiguration: every call logs and reports success, and nothing is
    /// stored or sent anywhere.
    /// </summary>
    public class BeldanixConfigurationAdapterMock : IBeldanixConfiguration
    {
        /// <summary>
        /// Built once and returned as the same instance by every GetBeldanixCertificateInfoAsync call,
        /// so a caller that changes it changes what later calls see.
        /// </summary>
        private readonly CertificateInfo certificateInfo;
        /// <summary>
        /// Serilog logger used only at Verbose level, so these entries show up only when the sink's
        /// minimum level is Verbose.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Returned as the same instance by every GetBeldanixConfigurationAsync call; the Set* methods
        /// never update it.
        /// </summary>
        private readonly BeldanixConfiguration beldanixConfiguration;

        /// <summary>
        /// Stores the logger and builds the two fixed objects; nothing outside this constructor
        /// assigns them.
        /// </summary>
        public BeldanixConfigurationAdapterMock(ILogger logger)
        {
            this.logger = logger;
            // Mixes a manual server name with automatic TLS certificates and points everything at
            // the loopback address and localhost.
            beldanixConfiguration = new BeldanixConfiguration
            {
                LetsEncryptEmailAddress = "testuser@mail.local",
                PublicIpAddress = "127.0.0.1",
                Servername = "localhost",
                ServernameMode = ServernameMode.Manual,
                TlsCertificateMode = CertificateMode.Automatic
            };
            // InstallationStates starts as an empty dictionary rather than null, so callers can
            // enumerate it straight away; ValidUntil is a fixed constant, so checks against the
            // current clock depend on when the code runs.
            certificateInfo = new CertificateInfo()
            {
                Name = "Test Certificate",
                Issuer = "Zenranix GmbH",
                Thumbprint = "Thumbprint",
                ValidUntil = new DateTime(2022, 12, 31),
                InstallationStates = new Dictionary<string, InstallationState>(),
                StoreLocation = StoreLocation.LocalMachine,
                StoreName = StoreName.Root
            };
        }

        /// <summary>
        /// Returns a successful Result whose value is false, so callers take the "trust not yet
        /// established" path rather than an error path.
        /// </summary>
        public Task<Result<bool>> IsTrustEstablishedAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("IsTrustEstablishedAsync"); return Result.Ok(false); }, cancellationToken);

        /// <summary>
        /// The identity is logged as a structured property and then ignored.
        /// </summary>
        public Task<Result> AddVelvodexOnDnsAdminUser(string windowsUserIdentity, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("AddVelvodexOnDnsAdminUser, windowsUserIdentity: {windowsUserIdentity}", windowsUserIdentity); return Result.Ok(); }, cancellationToken);

        /// <summary>
        /// Because the token goes to Task.Run, an already cancelled token yields a cancelled task
        /// rather than a Result.
        /// </summary>
        public Task<Result<BeldanixConfiguration>> GetBeldanixConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("GetBeldanixConfigurationAsync"); return Result.Ok(beldanixConfiguration); }, cancellationToken);

        public Task<Result> RemoveBeldanixConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("RemoveBeldanixConfigurationAsync"); return Result.Ok(); }, cancellationToken);

        /// <summary>
        /// The enum is logged through ToString, so the log holds its name rather than its numeric
        /// value.
        /// </summary>
        public Task<Result> SetServernameModeAsync(ServernameMode mode, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetServernameModeAsync, servernameMode: {mode}", mode.ToString()); return Result.Ok(); }, cancellationToken);

        /// <summary>
        /// Both values are only logged, so a later GetBeldanixConfigurationAsync still reports
        /// localhost and the loopback address.
        /// </summary>
        public Task<Result> SetDnsInfoAsync(string servername, string ipAddress, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetDnsInfoAsync, servername: {servername}, ipAddress: {ipAddress}", servername, ipAddress); return Result.Ok(); }, cancellationToken);

        public Task<Result> SetLetsEncryptEmailAsync(string emailAddress, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetLetsEncryptEmail, emailAddress: {emailAddress}", emailAddress); return Result.Ok(); }, cancellationToken);

        public Task<Result> SetTlsCertificateModeAsync(CertificateMode certificateMode, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetTlsCertificateModeAsync, certificateMode: {certificateMode}", certificateMode.ToString()); return Result.Ok(); }, cancellationToken);

        public Task<Result<CertificateInfo>> GetBeldanixCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("GetBeldanixCertificateInfoAsync"); return Result.Ok(certificateInfo); }, cancellationToken);

        /// <summary>
        /// The argument is neither logged nor kept; GetBeldanixCertificateInfoAsync keeps returning the
        /// constructor's instance.
        /// </summary>
        public Task<Result> SetCertificateInfoAsync(CertificateInfo certificateInfo, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetCertificateInfoAsync"); return Result.Ok(); }, cancellationToken);

        public Task<Result> RemoveBeldanixCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("RemoveBeldanixCertificateInfoAsync"); return Result.Ok(); }, cancellationToken);

        /// <summary>
        /// Synchronous and not logged; every call returns the same constant string.
        /// </summary>
        public string GetRandomPassword() => "RandomPassword";

        /// <summary>
        /// Builds a new RemoteConnectorInfo on each call, unlike the cached fields; only the two
        /// host names are set, both to localhost.
        /// </summary>
        public Task<Result<RemoteConnectorInfo>> GetRemoteConnectorInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("GetRemoteConnectorInfoAsync"); return Result.Ok(new RemoteConnectorInfo { AuthenticationEndpointHost = "localhost", ConnectorEndpointHost = "localhost" }); }, cancellationToken);

        public Task<Result> SetRemoteConnectorAccessAsync(RemoteConnectorAccessInfo remoteConnectorAccessInfo, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetRemoteConnectorAccessAsync"); return Result.Ok(); }, cancellationToken);

        public Task<Result> SetRemoteConnectorEnableAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetRemoteConnectorEnableAsync"); return Result.Ok(); }, cancellationToken);

        public Task<Result> SetRemoteConnectorDisableAsync(IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetRemoteConnectorDisableAsync"); return Result.Ok(); }, cancellationToken);

        /// <summary>
        /// The log text names a different method and leaves out sccBaseUrl, which is ignored.
        /// </summary>
        public Task<Result> SetControlCenterConfiguration(string sccBaseUrl, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetSccUrlAsync"); return Result.Ok(); }, cancellationToken);

        /// <summary>
        /// The flag is neither logged nor stored.
        /// </summary>
        public Task<Result> SetRemoteConnectorAutoClientCertsAsync(bool autoGenerateClientCertificates, IProgress<int> progress, CancellationToken cancellationToken)
            => Task.Run(() => { logger.Verbose("SetRemoteConnectorAutoClientCertsAsync"); return Result.Ok(); }, cancellationToken);
    }
}
