/*
 * Implements the certificate generator contract without doing any certificate work: each operation
 * runs a delegate on the thread pool that only writes a verbose log entry and returns a successful
 * result.
 */
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CertificateGenerator
{
    public class CertificateGeneratorMock : IBeldanixCertificateGenerator
    {
        private readonly ILogger logger;

        public CertificateGeneratorMock(ILogger logger)
        {
            this.logger = logger;
        }

        public Task<Result> GenerateAndInstallCertificate(string servername, string emailAddress, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // The token reaches only Task.Run, so it can cancel the task before the delegate
            // starts but is not checked inside it.
            return Task.Run((() =>
            {
                logger.Verbose("GenerateAndInstallCertificate");
                return Result.Ok();
            }), cancellationToken);
        }

        public Task<Result> RenewCertificate(IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run((() =>
            {
                logger.Verbose("RenewCertificate");
                return Result.Ok();
            }), cancellationToken);
        }
    }
}
