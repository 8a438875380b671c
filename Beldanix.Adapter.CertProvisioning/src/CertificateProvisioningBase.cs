/*
 * Gives the certificate provisioners shared plumbing: it holds the logger and the service identity
 * passed in by each subclass, and it leaves provisioning, deprovisioning and thumbprint lookup
 * abstract. It also supplies a default removal of a certificate, by thumbprint, from the machine's
 * personal store. Subclasses call that removal from their own deprovisioning, or override it.
 */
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
    public abstract class CertificateProvisioningBase : ICertificateProvisioning
    {
        protected readonly ILogger Logger;
        /// <summary>
        /// Fixed at construction by the subclass and returned unchanged by GetService.
        /// </summary>
        protected readonly IpPbxServices ServiceType;

        protected CertificateProvisioningBase(ILogger logger, IpPbxServices serviceType)
        {
            Logger = logger;
            ServiceType = serviceType;
        }

        public abstract Task<Result<InstallationState>> ProvisionAsync(
            X509Certificate2 certificate,
            IProgress<int> progress,
            CancellationToken cancellationToken);

        public abstract Task<Result> DeprovisionAsync(
            string certificateThumbprint,
            IProgress<int> progress,
            CancellationToken cancellationToken);

        public abstract Task<Result<string>> GetProvisionedCertificateThumbprintAsync(
            IProgress<int> progress,
            CancellationToken cancellationToken);

        public virtual IpPbxServices GetService()
        {
            Logger.Verbose("GetService");
            return ServiceType;
        }

        /// <summary>
        /// Runs on the thread pool. The token only stops the task from starting, because the store
        /// work itself never checks it. A null, empty or whitespace thumbprint, or no match, counts
        /// as success, so callers can pass whatever they last stored. Any exception becomes a
        /// failed Result rather than a faulted task.
        /// </summary>
        public virtual Task<Result> RemoveCertificateFromStore(
            string thumbprint,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(thumbprint))
                {
                    return Result.Ok();
                }

                Logger.Verbose("RemoveCertificateFromStore for thumbprint {thumbprint}", thumbprint);

                try
                {
                    // The using declaration disposes the store even when Open, Find or RemoveRange
                    // throws before Close is reached.
                    using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);

                    // validOnly false also matches expired or untrusted certificates, so every
                    // certificate with that thumbprint is removed.
                    var certs = store.Certificates.Find(
                        X509FindType.FindByThumbprint,
                        thumbprint,
                        validOnly: false);

                    if (certs.Count == 0)
                    {
                        store.Close();
                        return Result.Ok();
                    }

                    store.RemoveRange(certs);
                    store.Close();

                    return Result.Ok();
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not remove certificate from personal local store. Failed with: {errorMessage}", ex.Message);
                    return Result.Fail("Could not remove certificate from personal local store. Failed with: " + ex.Message);
                }
            }, cancellationToken);
        }
    }
}
