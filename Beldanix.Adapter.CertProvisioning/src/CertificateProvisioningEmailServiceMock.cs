using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CertProvisioning
{
    public class CertificateProvisioningEmailServiceMock : ICertificateProvisioning
    {
        private readonly ILogger logger;

        public CertificateProvisioningEmailServiceMock(
            ILogger logger)
        {
            this.logger = logger;
        }

        public Task<Result<InstallationState>> ProvisionAsync(
            X509Certificate2 certificate,
            IProgress<int>? progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("ProvisionAsync for EmailService (Mock)");
            return Task.FromResult(Result.Ok(InstallationState.Installed));
        }

        public Task<Result> DeprovisionAsync(
            string certificateThumbprint,
            IProgress<int>? progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("DeprovisionAsync for EmailService (Mock)");
            return Task.FromResult(Result.Ok());
        }

        /// <summary>
        /// Reports EmailService, matching the identity the real provisioner passes to its base.
        /// </summary>
        public IpPbxServices GetService()
        {
            logger.Verbose("GetService");
            return IpPbxServices.EmailService;
        }

        public Task<Result> RemoveCertificateFromStore(
            string thumbprint,
            IProgress<int>? progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("RemoveCertificateFromStore for EmailService (Mock)");
            return Task.FromResult(Result.Ok());
        }

        /// <summary>
        /// The fixed non-empty value lets callers exercise the path where a certificate appears to
        /// be already provisioned.
        /// </summary>
        public Task<Result<string>> GetProvisionedCertificateThumbprintAsync(
            IProgress<int>? progress,
            CancellationToken cancellationToken)
        {
            logger.Verbose("GetProvisionedCertificateThumbprintAsync for EmailService (Mock)");
            return Task.FromResult(Result.Ok("MockThumbprint"));
        }
    }
}
