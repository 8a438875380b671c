using FluentResults;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    /// <summary>
    /// Binds and unbinds certificates for one service; GetService tells which one.
    /// </summary>
    public interface ICertificateProvisioning
    {
        /// <summary>
        /// Provisions the given certificate.
        /// </summary>
        /// <param name="certificate">The certificate to provision.</param>
        /// <param name="progress">The progress indicator.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A result indicating if the service is provisioned and the used protocol.</returns>
        Task<Result<InstallationState>> ProvisionAsync(X509Certificate2 certificate, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Deprovisions the certificate given by its thumbprint.
        /// </summary>
        /// <param name="certificateThumbprint">The certificate thumbprint to deprovision.</param>
        /// <param name="progress">The progress indicator.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A result indicating if the certificate is deprovisioned.</returns>
        Task<Result> DeprovisionAsync(string certificateThumbprint, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// The service this adapter works on, used to key its installation state.
        /// </summary>
        IpPbxServices GetService();

        /// <summary>
        /// Removes the given certificate from windows certificate store.
        /// </summary>
        /// <param name="thumbprint">The certificate thumbprint.</param>
        /// <param name="progress">The progress indicator.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A result indicating if the certificate is removed from store.</returns>
        Task<Result> RemoveCertificateFromStore(string thumbprint, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the certificate thumbprint that has been provisioned for on this {service, port, start IP} combination.
        /// </summary>
        /// <param name="progress">The progress indicator.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The thumbprint of the provisioned certificate.</returns>
        Task<Result<string>> GetProvisionedCertificateThumbprintAsync(IProgress<int> progress, CancellationToken cancellationToken);
    }
}
