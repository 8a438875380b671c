/*
 * Defines certificate operations: install from a file plus SecureString password, generate and
 * install, renew and remove. Each is asynchronous, takes progress and a cancellation token, and
 * returns a FluentResults Result. The only synchronous member is GetCertificateInfoFromFile.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixCertificateCommand
    {
        /// <summary>
        /// Only this install call returns the resulting CertificateInfo; the generate, renew and
        /// remove calls report just success or errors.
        /// </summary>
        Task<Result<CertificateInfo>> InstallCertificateAsync(System.IO.FileInfo certificateFilePath, SecureString certificateFilePassword, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> GenerateAndInstallCertificateAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RenewCertificateAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveCertificateAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Result<CertificateInfo> GetCertificateInfoFromFile(System.IO.FileInfo certificateFilePath, SecureString certificateFilePassword);
    }
}
