using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace Beldanix.Contracts.Interfaces
{
    /// <summary>
    /// Issues and renews Let's Encrypt certificates.
    /// </summary>
    public interface IBeldanixCertificateGenerator
    {
        /// <summary>
        /// Generates and installs the Let's Encrypt certificate.
        /// </summary>
        /// <param name="servername">The servername.</param>
        /// <param name="emailAddress">The email address.</param>
        Task<Result> GenerateAndInstallCertificate(string servername, string emailAddress, IProgress<int> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Takes no name, so it must reuse what an earlier generate call set up.
        /// </summary>
        Task<Result> RenewCertificate(IProgress<int> progress, CancellationToken cancellationToken);
    }
}
