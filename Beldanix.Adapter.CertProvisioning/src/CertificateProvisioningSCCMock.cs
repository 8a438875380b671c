/*
 * Takes the place of the control center provisioning: each operation completes with success, the
 * Unknown service key or an empty thumbprint. Nothing touches the certificate store, the bindings,
 * the settings file or the stored URL. Apart from the certificate parameter's type being written
 * with its full namespace, it behaves like the management API mock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Serilog;
using Beldanix.Adapter.CertProvisioning;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;

namespace Beldanix.Adapter.CertProvisioning
{
    /// <summary>
    /// Mock implementation of ICertificateProvisioning for testing purposes.
    /// </summary>
    public class CertificateProvisioningSCCMock : ICertificateProvisioning
    {
        /// <summary>
        /// Only used for the verbose lines in the provision and deprovision calls.
        /// </summary>
        private readonly ILogger logger;

        public CertificateProvisioningSCCMock(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Mock implementation - simulates certificate provisioning.
        /// </summary>
        public Task<Result<InstallationState>> ProvisionAsync(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("ProvisionAsync");
                return Result.Ok(InstallationState.Installed);
            }, cancellationToken);
        }

        public Task<Result> DeprovisionAsync(string certificateThumbprint, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("DeprovisionAsync");
                return Result.Ok();
            }, cancellationToken);
        }

        /// <summary>
        /// Mock implementation - returns an unknown service.
        /// </summary>
        public IpPbxServices GetService()
        {
            // Returns the same Unknown key as the management API mock, so the provider keeps
            // whichever of the two it receives first and skips the other.
            return IpPbxServices.Unknown;
        }

        /// <summary>
        /// Mock implementation - simulates removing a certificate.
        /// </summary>
        public Task<Result> RemoveCertificateFromStore(string thumbprint, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // No token is passed to Task.Run here, so cancellation has no effect on this call.
            return Task.Run(() =>
            {
                return Result.Ok();
            });
        }

        public Task<Result<string>> GetProvisionedCertificateThumbprintAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // An empty string is how the real adapters signal that no certificate is bound to
                // the port.
                return Result.Ok("");
            });
        }
    }
}
