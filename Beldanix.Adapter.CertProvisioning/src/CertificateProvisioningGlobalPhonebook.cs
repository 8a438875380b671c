/*
 * Provisions a certificate for the global phonebook directory service, which uses its own service
 * certificate store rather than the machine's personal store. Provisioning grants NetworkService
 * access to the private key, empties that service store, and then adds the new certificate.
 * Deprovisioning empties the store regardless of thumbprint. The inherited thumbprint removal and
 * the thumbprint lookup are replaced by operations that do nothing and succeed.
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
    public class CertificateProvisioningGlobalPhonebook : CertificateProvisioningBase
    {
        /// <summary>
        /// Used both for the installation check and to open the service's certificate store.
        /// </summary>
        private const string LdapServiceName = "ADAM_VelvodexGlobalPhonebook";

        private readonly ICdsNotification cdsNotification;
        private readonly IWindowsApi windowsApi;

        public CertificateProvisioningGlobalPhonebook(ILogger logger, IWindowsApi windowsApi, ICdsNotification cdsNotification) : base(logger, IpPbxServices.GlobalPhonebook)
        {
            this.windowsApi = windowsApi;
            this.cdsNotification = cdsNotification;
        }

        /// <summary>
        /// Steps: check installation, open the service store, grant private key access, then
        /// replace the store contents. A failed grant returns before the using declaration, so the
        /// store is closed by hand on that path.
        /// </summary>
        public override Task<Result<InstallationState>> ProvisionAsync(
            X509Certificate2 certificate,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                Logger.Verbose("ProvisionAsync");

                var isServiceInstalled = windowsApi.IsServiceInstalled(LdapServiceName);
                if (isServiceInstalled.IsFailed)
                {
                    return isServiceInstalled.ToResult();
                }

                if (!isServiceInstalled.Value)
                {
                    return Result.Ok(InstallationState.NotInstalled);
                }

                var serviceStore = windowsApi.GetServiceStore(LdapServiceName);
                if (serviceStore.IsFailed)
                {
                    return serviceStore.ToResult();
                }

                var res = windowsApi.AllowAccountToAccessPrivateKey(certificate, "NT AUTHORITY\\NetworkService");
                if (res.IsFailed)
                {
                    serviceStore.Value.Close();
                    return res;
                }

                using var store = serviceStore.Value;
                try
                {
                    // Clearing the store first means the store keeps only the new certificate
                    // after this block.
                    RemoveAllCerts(store);
                    store.Add(certificate);
                    store.Close();
                }
                catch (Exception ex)
                {
                    Logger.Error("Add certificate to store failed with: {errorMessage}", ex.Message);
                    return Result.Fail("Add certificate to store failed with: " + ex.Message);
                }

                return Result.Ok(InstallationState.Installed);
            }, cancellationToken);
        }

        /// <summary>
        /// The thumbprint is ignored and every certificate in the service store is removed.
        /// Exceptions are not caught here, so they fault the returned task instead of producing a
        /// failed Result.
        /// </summary>
        public override Task<Result> DeprovisionAsync(
            string certificateThumbprint,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            Logger.Verbose("DeprovisionAsync");

            return Task.Run(() =>
            {
                var store = windowsApi.GetServiceStore(LdapServiceName);
                if (store.IsFailed)
                {
                    return store.ToResult();
                }

                RemoveAllCerts(store.Value);
                store.Value.Close();
                return Result.Ok();
            }, cancellationToken);
        }

        /// <summary>
        /// Overridden so the base removal from LocalMachine\My never runs for this service; it
        /// always returns Ok.
        /// </summary>
        public override Task<Result> RemoveCertificateFromStore(
            string thumbprint,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            Logger.Verbose("RemoveCertificateFromStore");
            return Task.Run(Result.Ok, cancellationToken);
        }

        /// <summary>
        /// The lookup always returns an empty string.
        /// </summary>
        public override Task<Result<string>> GetProvisionedCertificateThumbprintAsync(
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                return Result.Ok(string.Empty);
            }, cancellationToken);
        }

        /// <summary>
        /// Walks the store's certificate collection and removes each certificate it finds. The
        /// caller opens and closes the store.
        /// </summary>
        private void RemoveAllCerts(X509Store store)
        {
            Logger.Verbose("Remove all existing certs from Velvodex Global Phonebook personal store");

            var enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var currentCertificate = enumerator.Current;
                store.Remove(currentCertificate);
            }
        }
    }
}
