/*
 * Installs a given certificate for the management API service, removes it again, and reports which
 * certificate is bound to that service's HTTPS port. Each operation finds the service's config
 * file through an MSI component lookup and reads the port from it. It then works on the local
 * machine's personal store and on the port's certificate binding through IWindowsApi. Provisioning
 * checks that the service is installed before changing anything. Deprovisioning first removes the
 * certificate from the store through the base class, and only then clears the URL registration and
 * binding for the port.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Beldanix.Adapter.CertProvisioning;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;

namespace Beldanix.Adapter.CertProvisioning
{
    public class CertificateProvisioningMgmtApi  : CertificateProvisioningBase
    {
        /// <summary>
        /// Name of the Windows service whose presence decides whether provisioning is attempted at
        /// all.
        /// </summary>
        const string MgmtApiServiceName = "IpPbxMgmt";
        const string ConfigFileComponentGuid = "{B3CA9657-4C4C-44F4-BB25-ADDB14B3871F}";
        private const string MgmtServiceUpgradeCode = "{63A69B2F-4185-4525-B681-372BA8C5CDF3}";
        /// <summary>
        /// Key read from the app configuration file to get the port the service listens on; every
        /// operation here needs it.
        /// </summary>
        private const string PortAttribute = "IpPbx.Port";
        private readonly IWindowsApi windowsApi;

        public CertificateProvisioningMgmtApi(ILogger logger, IWindowsApi windowsApi) :base(logger, IpPbxServices.ManagementApi)
        {
            this.windowsApi = windowsApi;
        }

        public override Task<Result<InstallationState>> ProvisionAsync(X509Certificate2 certificate, IProgress<int> progress, CancellationToken cancellationToken)
        {
            // The token passed to Task.Run only stops the work if it is cancelled before the
            // delegate starts; the body never checks it, and progress is never reported.
            return Task.Run(() =>
            {
                Logger.Verbose("ProvisionAsync");

                var isServiceInstalled = windowsApi.IsServiceInstalled(MgmtApiServiceName);
                if (isServiceInstalled.IsFailed)
                {
                    return isServiceInstalled.ToResult();
                }

                // A missing service is not an error: the result is Ok with NotInstalled, so
                // callers can tell "nothing to do" from a failure.
                if (isServiceInstalled.Value == false)
                {
                    return Result.Ok(InstallationState.NotInstalled);
                }

                var configPath = windowsApi.GetMsiComponentPath(MgmtServiceUpgradeCode, ConfigFileComponentGuid);

                // An empty or whitespace path also counts as NotInstalled rather than as a
                // failure.
                if (string.IsNullOrWhiteSpace(configPath))
                {
                    return Result.Ok(InstallationState.NotInstalled);
                }

                var port = windowsApi.GetValueFromAppConfiguration(configPath, PortAttribute);

                // Unlike a missing config file, a config without a port is a failure, since the
                // service exists but the binding cannot be made.
                if (string.IsNullOrWhiteSpace(port))
                {
                    Logger.Error("Could not read port from config");
                    return Result.Fail("Could not read port from config");
                }

                // The port is still a string here; AddMgmtApiCertificate parses it, so "8443"
                // becomes 8443 while text such as "abc" fails.
                var addResult = AddMgmtApiCertificate(certificate, port);
                if (addResult.IsFailed)
                {
                    return addResult;
                }

                return Result.Ok(InstallationState.Installed);
            }, cancellationToken);
        }

        public override async Task<Result> DeprovisionAsync(string certificateThumbprint, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            Logger.Verbose("DeprovisionAsync");

            // Store removal comes first; if it fails, the method returns at once and the URL
            // registration and binding for the port are left as they are.
            var removeResult = await RemoveCertificateFromStore(certificateThumbprint, progress, cancellationToken);
            if (removeResult.IsFailed)
            {
                return removeResult;
            }

            var configPath = windowsApi.GetMsiComponentPath(MgmtServiceUpgradeCode, ConfigFileComponentGuid);
            // Without a config file the port is unknown, so after the store removal the method
            // stops here and still reports success.
            if (string.IsNullOrWhiteSpace(configPath))
            {
                Logger.Information("MgmtApi config file not found -> skip further de-provisioning steps.");
                return Result.Ok();
            }

            var port = windowsApi.GetValueFromAppConfiguration(configPath, PortAttribute);
            if (string.IsNullOrWhiteSpace(port))
            {
                Logger.Error("Could not read port from MgmtApi config file");
                return Result.Fail("Could not read port from MgmtApi config file");
            }

            if (!int.TryParse(port, out var portInt))
            {
                Logger.Error("Could not parse port {port}", port);
                return Result.Fail($"Could not parse port {port}");
            }

            // The results of these two calls are not inspected, so once the port parses the method
            // returns Ok.
            windowsApi.RemoveUrlRegistration("ippbx", portInt);
            windowsApi.DeleteSslCertificateBinding(portInt);
            return Result.Ok();
        }

        public override Task<Result<string>> GetProvisionedCertificateThumbprintAsync(IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // An empty string, not a failure, means no thumbprint could be found; every path
                // that cannot find one returns it.
                var configPath = windowsApi.GetMsiComponentPath(MgmtServiceUpgradeCode, ConfigFileComponentGuid);
                if (string.IsNullOrWhiteSpace(configPath))
                {
                    return Result.Ok(string.Empty);
                }

                var port = windowsApi.GetValueFromAppConfiguration(configPath, PortAttribute);
                // A missing or non-numeric port ends the lookup with an empty thumbprint and no
                // log entry.
                if (string.IsNullOrWhiteSpace(port) || !int.TryParse(port, out var portInt))
                {
                    return Result.Ok(string.Empty);
                }

                var thumbprint = windowsApi.GetCertificateThumbprint(portInt);
                // A successful lookup that yields only whitespace is treated like a missing
                // binding and falls through to the warning below.
                if (thumbprint.IsSuccess && !string.IsNullOrWhiteSpace(thumbprint.Value))
                {
                    return Result.Ok(thumbprint.Value);
                }

                Logger.Warning("Could not find find thumbprint for certificate bound to port {portInt}", portInt);
                return Result.Ok(string.Empty);
            }, cancellationToken);
        }

        /// <summary>
        /// Parses the port, adds the certificate to LocalMachine\My, then binds it through
        /// UpdateCertificate with the "ippbx" URL path under the LocalSystem account. The checks
        /// run before the store is opened, so a null certificate or a bad port changes nothing. A
        /// binding failure comes after the add, so the certificate then stays in the store.
        /// </summary>
        private Result AddMgmtApiCertificate(X509Certificate2 certificate, string port)
        {
            Logger.Verbose("AddMgmtApiCertificate");

            if (certificate is null)
            {
                Logger.Error("Please provide a valid X509Certificate2 certificate.");
                return Result.Fail("Please provide a valid X509Certificate2 certificate.");
            }

            // convert port to integer
            if (!int.TryParse(port, out var portInt)) {
                Logger.Error("Cannot parse port {port}", port);
                return Result.Fail($"Cannot parse port {port}");
            }

            // add certificate to local store
            try
            {
                // using disposes the store even when Open or Add throws; any exception becomes a
                // failed Result carrying its message.
                using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
            }
            catch (Exception e)
            {
                Logger.Error("Could not add certificate to personal local store. Failed with: {errorMessage}", e.Message);
                return Result.Fail($"Could not add certificate to personal local store. Failed with: {e.Message}");
            }

            // bind port to certificate
            var bindingResult = windowsApi.UpdateCertificate(certificate, "ippbx", portInt, NetshBindingAccount.LocalSystem);
            // The binding result is returned as is, so its errors reach the caller unchanged.
            if (bindingResult.IsFailed)
            {
                return bindingResult;
            }

            return Result.Ok();
        }
    }
}
