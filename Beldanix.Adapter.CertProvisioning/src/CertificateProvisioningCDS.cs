/*
 * Provisions a certificate for the config data store service. It checks that the service is
 * installed, adds the certificate to LocalMachine\My, then binds it through the Windows API to the
 * URL reservation and SSL binding on ports 9100 and 9101. Deprovisioning removes the certificate
 * with the base store removal, then clears the bindings on both ports. The provisioned thumbprint
 * is read back from the binding on port 9101.
 */
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CertProvisioning
{
    public class CertificateProvisioningCDS : CertificateProvisioningBase
    {
        private const string CDSServiceName = "IpPbxCDS";
        /// <summary>
        /// Port whose SSL binding serves as the source of the provisioned thumbprint; port 9100 is
        /// listed literally next to it in the port lists.
        /// </summary>
        private const int AuthenticationPort = 9101;

        private readonly ICdsNotification cdsNotification;
        private readonly IWindowsApi windowsApi;

        public CertificateProvisioningCDS(ILogger logger, IWindowsApi windowsApi, ICdsNotification cdsNotification)
            : base(logger, IpPbxServices.ConfigDataStore)
        {
            this.windowsApi = windowsApi;
            this.cdsNotification = cdsNotification;
        }

        /// <summary>
        /// Returns NotInstalled without touching the store when the service is missing. A failure
        /// of the installation check is passed on as a failed Result.
        /// </summary>
        public override Task<Result<InstallationState>> ProvisionAsync(
            X509Certificate2 certificate,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                Logger.Verbose("ProvisionAsync");

                var isServiceInstalled = windowsApi.IsServiceInstalled(CDSServiceName);
                if (isServiceInstalled.IsFailed)
                {
                    // ToResult keeps the errors of the boolean result but drops its value, so the
                    // failure can be returned as Result of InstallationState.
                    return isServiceInstalled.ToResult();
                }

                if (!isServiceInstalled.Value)
                {
                    return Result.Ok(InstallationState.NotInstalled);
                }

                var addCertResult = AddCDSCertificates(certificate);
                if (addCertResult.IsFailed)
                {
                    return addCertResult;
                }

                return Result.Ok(InstallationState.Installed);
            }, cancellationToken);
        }

        /// <summary>
        /// If the store removal fails, it returns at once and the bindings are left in place. After
        /// that, the outcome of each binding cleanup is ignored, so this reports success even if a
        /// port could not be cleaned.
        /// </summary>
        public override async Task<Result> DeprovisionAsync(
            string certificateThumbprint,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            Logger.Verbose("DeprovisionAsync");

            var res = await RemoveCertificateFromStore(certificateThumbprint, progress, cancellationToken);
            if (res.IsFailed)
            {
                return res;
            }

            var ipPbxPorts = new List<int> { 9100, AuthenticationPort };
            foreach (var port in ipPbxPorts)
            {
                _ = windowsApi.RemoveUrlRegistration("ippbx", port);
                _ = windowsApi.DeleteSslCertificateBinding(port);
            }

            return Result.Ok();
        }

        /// <summary>
        /// The lambda never fails. A failed lookup or a blank thumbprint both give Ok with an empty
        /// string, after a warning.
        /// </summary>
        public override Task<Result<string>> GetProvisionedCertificateThumbprintAsync(
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                var result = windowsApi.GetCertificateThumbprint(AuthenticationPort);
                if (result.IsSuccess && !string.IsNullOrWhiteSpace(result.Value))
                {
                    return Result.Ok(result.Value);
                }
                Logger.Warning("Could not find find thumbprint for certificate bound to port {AuthenticationPort}", AuthenticationPort);
                return Result.Ok(string.Empty);
            }, cancellationToken);
        }

        /// <summary>
        /// Adds the certificate to the store first, then updates each port in list order. Example:
        /// if port 9100 fails, its error is returned, port 9101 is never updated, and the
        /// certificate stays in the store.
        /// </summary>
        private Result AddCDSCertificates(X509Certificate2 certificate)
        {
            Logger.Verbose("AddCDSCertificates");

            if (certificate == null)
            {
                Logger.Error("Please provide a valid X509Certificate2 certificate.");
                return Result.Fail("Please provide a valid X509Certificate2 certificate.");
            }

            try
            {
                using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                {
                    store.Add(certificate);
                }
                store.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("Could not add certificate to personal local store. Failed with: {errorMessage}", ex.Message);
                return Result.Fail("Could not add certificate to personal local store. Failed with: " + ex.Message);
            }

            var ipPbxPorts = new List<int> { 9100, AuthenticationPort };
            foreach (var port in ipPbxPorts)
            {
                var res = windowsApi.UpdateCertificate(certificate, "ippbx", port, NetshBindingAccount.LocalSystem);
                if (!res.IsSuccess)
                {
                    return res;
                }
            }

            return Result.Ok();
        }
    }
}
