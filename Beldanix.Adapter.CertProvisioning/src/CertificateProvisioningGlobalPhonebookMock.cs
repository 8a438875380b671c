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
    public class CertificateProvisioningGlobalPhonebookMock : ICertificateProvisioning
    {
        private readonly ILogger logger;

        public CertificateProvisioningGlobalPhonebookMock(
            ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The token only takes effect if cancellation happens before the task starts.
        /// </summary>
        public Task<Result<InstallationState>> ProvisionAsync(
            X509Certificate2 certificate,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("ProvisionAsync");
                return Result.Ok(InstallationState.Installed);
            }, cancellationToken);
        }

        public Task<Result> DeprovisionAsync(
            string certificateThumbprint,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                logger.Verbose("DeprovisionAsync");
                return Result.Ok();
            }, cancellationToken);
        }

        /// <summary>
        /// Returns ConfigDataStore; the real global phonebook provisioner identifies as
        /// GlobalPhonebook.
        /// </summary>
        public IpPbxServices GetService()
        {
            return IpPbxServices.ConfigDataStore;
        }

        /// <summary>
        /// No token is passed to Task.Run, so cancellation has no effect on this task.
        /// </summary>
        public Task<Result> RemoveCertificateFromStore(
            string thumbprint,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                return Result.Ok();
            });
        }

        public Task<Result<string>> GetProvisionedCertificateThumbprintAsync(
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                return Result.Ok("");
            });
        }
    }
}
