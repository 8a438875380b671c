/*
 * Gathers the configuration surface: reading and removing the stored BeldanixConfiguration,
 * setting its servername mode, DNS info, Let's Encrypt email and TLS certificate mode, managing
 * stored certificate info and remote connector settings, and setting the control center URL. Every
 * member except GetRandomPassword is asynchronous, takes an IProgress<int> and a
 * CancellationToken, and returns a FluentResults Result, so failures come back as values rather
 * than exceptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixConfiguration
    {
        /// <summary>
        /// Checks if trust has been established to the IP-PBX Control Center.
        /// </summary>
        Task<Result<bool>> IsTrustEstablishedAsync(IProgress<int> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the Windows user identity as a string; the result carries no data, only success or
        /// errors.
        /// </summary>
        Task<Result> AddVelvodexOnDnsAdminUser(string windowsUserIdentity, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<BeldanixConfiguration>> GetBeldanixConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveBeldanixConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken);

        Task<Result> SetServernameModeAsync(ServernameMode mode, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetDnsInfoAsync(string servername, string ipAddress, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetLetsEncryptEmailAsync(string emailAddress, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetTlsCertificateModeAsync(CertificateMode certificateMode, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Certificate details are read, set and removed apart from the BeldanixConfiguration,
        /// which holds only the TLS certificate mode and no certificate fields.
        /// </summary>
        Task<Result<CertificateInfo>> GetBeldanixCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetCertificateInfoAsync(CertificateInfo certificateInfo, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveBeldanixCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken);

        String GetRandomPassword();

        Task<Result<RemoteConnectorInfo>> GetRemoteConnectorInfoAsync(IProgress<int> progress, CancellationToken cancellationToken);
        /// <summary>
        /// The access info carries host and port pairs but no enable flag; enabling and disabling
        /// go through the two calls below.
        /// </summary>
        Task<Result> SetRemoteConnectorAccessAsync(RemoteConnectorAccessInfo remoteConnectorAccessInfo, IProgress<int> progress, CancellationToken cancellationToken);

        Task<Result> SetRemoteConnectorEnableAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetRemoteConnectorDisableAsync(IProgress<int> progress, CancellationToken cancellationToken);
        
        // Configures the control center url.
        Task<Result> SetControlCenterConfiguration(string sccBaseUrl, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
