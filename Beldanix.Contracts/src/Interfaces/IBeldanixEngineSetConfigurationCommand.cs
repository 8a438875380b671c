/*
 * Engine commands that write configuration: servername mode, TLS certificate mode, DNS servername
 * and IP address, Let's Encrypt email, certificate info and the Scc base URL. Every member is
 * asynchronous, takes progress and a cancellation token, and returns a FluentResults Result with
 * no value, so callers learn only success or the errors.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixEngineSetConfigurationCommand
    {
        Task<Result> SetServernameModeAsync(ServernameMode mode, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetTlsModeAsync(CertificateMode certificateMode, IProgress<int> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Servername and IP address are set together in one call rather than separately.
        /// </summary>
        Task<Result> SetDnsInfoAsync(string servername, string ipAddress, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetLetsEncryptEmailAsync(string emailAddress, IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetCertificateInfoAsync(CertificateInfo certificateInfo, IProgress<int> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Removes the whole configuration; RemoveBeldanixCertificateInfoAsync clears only the
        /// certificate part.
        /// </summary>
        Task<Result> RemoveBeldanixConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> RemoveBeldanixCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> SetSccUrlAsync(string sccBaseUrl, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
