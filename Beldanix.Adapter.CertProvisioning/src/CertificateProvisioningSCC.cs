/*
 * Installs a certificate for the control center service, binds it to that service's HTTPS port,
 * and publishes the resulting URL to a start menu shortcut, the registry and the engine's stored
 * configuration. The port comes from a JSON app settings file found by MSI component lookup.
 * GetSccPort is the only source of the port for provisioning, deprovisioning and the thumbprint
 * query. Provisioning runs the null and installed checks, adds the certificate to the machine's
 * personal store, binds it, then patches the URL. Deprovisioning clears the stored URL, removes
 * the certificate through the base class, then drops the URL registration and binding.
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
    public class CertificateProvisioningSCC : CertificateProvisioningBase
    {
        private const string SccShortcutName = "Velvodex Control Center.lnk";
        private const string SccSvcName = "IpPbxScc";
        /// <summary>
        /// Path segment used in the URL registration, in the binding and in the published URL, so
        /// these three must match.
        /// </summary>
        private const string SccBaseUrl = "swyxcontrolcenter";

        private const string SccProductUpgradeCode = "{63a69b2f-4185-4525-b681-372ba8c5cdf3}";
        private const string SccConfigComponentGuid = "{a2be797f-806e-4592-81d6-c4bbf5fbf386}";
        /// <summary>
        /// JSONPath into the settings file that holds the port as text.
        /// </summary>
        private const string SccPortJsonPath = "$.globalConfiguration.sccPort";

        /// <summary>
        /// Reads the engine configuration, whose server name becomes the host part of the published
        /// URL.
        /// </summary>
        private readonly IBeldanixEngineGetConfigurationCommand getConfigurationCommand;
        /// <summary>
        /// Writes the URL into the stored configuration; on deprovisioning an empty string is
        /// written.
        /// </summary>
        private readonly IBeldanixEngineSetConfigurationCommand setConfigurationCommand;
        private readonly IWindowsApi windowsApi;

        public CertificateProvisioningSCC(ILogger logger, IWindowsApi windowsApi, IBeldanixEngineGetConfigurationCommand getCommand,
            IBeldanixEngineSetConfigurationCommand setCommand): base(logger, IpPbxServices.VelvodexControlCenter)
        {
            this.windowsApi = windowsApi;
            this.getConfigurationCommand = getCommand;
            this.setConfigurationCommand = setCommand;
        }

        public override Task<Result<InstallationState>> ProvisionAsync(X509Certificate2 certificate, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // Task.Run unwraps the async lambda, so the returned task completes only after
            // PatchSccUrl finishes; the token only prevents a start, and progress is only passed
            // on.
            return Task.Run(async () =>
            {
                Logger.Verbose("ProvisionAsync");

                if (certificate is null)
                {
                    Logger.Error("Please provide a valid X509Certificate2 certificate.");
                    return Result.Fail("Please provide a valid X509Certificate2 certificate.");
                }

                var isServiceInstalled = windowsApi.IsServiceInstalled(SccSvcName);
                if (isServiceInstalled.IsFailed)
                {
                    return isServiceInstalled.ToResult();
                }

                // A missing service is reported as Ok with NotInstalled before the store is
                // changed.
                if (isServiceInstalled.Value == false)
                {
                    Logger.Information("SCC is not installed.");
                    return Result.Ok(InstallationState.NotInstalled);
                }

                // The certificate is added before the port is read, so a later port or binding
                // failure returns an error while the certificate remains in the store.
                try
                {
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

                var portResult = GetSccPort();
                if (portResult.IsFailed) {
                    Logger.Error(string.Join(",", portResult.Errors.Select(x => x.Message)));
                    return Result.Fail("Could not determine scc port");
                }

                var bindingResult = windowsApi.UpdateCertificate(certificate, SccBaseUrl, portResult.Value, NetshBindingAccount.LocalSystem);

                // The joined message is built before the check; on success it is empty and unused.
                var error = string.Join(",", bindingResult.Errors.Select(x => x.Message));
                if (bindingResult.IsFailed)
                {
                    return Result.Fail(error);
                }

                // Publishing the URL cannot fail the provisioning: PatchSccUrl only logs its
                // problems, so Installed is returned once the binding succeeds.
                await PatchSccUrl(portResult.Value.ToString(), progress, cancellationToken);

                return Result.Ok(InstallationState.Installed);
            }, cancellationToken);
        }

        public override async Task<Result> DeprovisionAsync(string certificateThumbprint, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            Logger.Verbose("DeprovisionAsync");

            // Clearing the stored URL comes first, and a failure here is only a warning, so the
            // certificate is still removed.
            var result = await setConfigurationCommand.SetSccUrlAsync(string.Empty, progress, cancellationToken);
            if (result.IsFailed)
            {
                Logger.Warning("Could not reset Velvodex Control Center url.");
            }

            var removeResult = await RemoveCertificateFromStore(certificateThumbprint, progress, cancellationToken);
            if (removeResult.IsFailed)
            {
                return removeResult;
            }

            // A port failure after the store removal ends the method with that failure and leaves
            // the URL registration and binding in place.
            var sccPortResult = GetSccPort();
            if (sccPortResult.IsFailed)
            {
                Logger.Error(string.Join(",", sccPortResult.Errors.Select(x => x.Message)));
                return sccPortResult.ToResult();
            }

            // The return values of these two calls are not checked.
            windowsApi.RemoveUrlRegistration(SccBaseUrl, sccPortResult.Value);
            windowsApi.DeleteSslCertificateBinding(sccPortResult.Value);

            return Result.Ok();
        }

        public override Task<Result<string>> GetProvisionedCertificateThumbprintAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            Logger.Verbose("GetProvisionedCertificateThumbprintAsync");

            return Task.Run(() =>
            {
                var serviceInstalled = windowsApi.IsServiceInstalled(SccSvcName);
                // Any failure, including a failed service query, yields an empty thumbprint rather
                // than a failed Result.
                if (serviceInstalled.IsFailed || serviceInstalled.Value == false)
                {
                    return Result.Ok(String.Empty);
                }

                var port = GetSccPort();
                if (port.IsFailed)
                {
                    return Result.Ok(String.Empty);
                }

                var thumbprint = windowsApi.GetCertificateThumbprint(port.Value);
                if (thumbprint.IsFailed)
                {
                    return Result.Ok(String.Empty);
                }

                return Result.Ok(thumbprint.Value);
            }, cancellationToken);
        }


        /// <summary>
        /// Wraps both lookups in try/catch, so an exception from IWindowsApi becomes a failed
        /// Result carrying its message. A null or empty path, a failed JSON read or text that is
        /// not an integer all fail. For example, "8443" gives 8443, while "" or "84a3" fail.
        /// </summary>
        private Result<int> GetSccPort()
        {
            try
            {
                var sccUiConfigPath = windowsApi.GetMsiComponentPath(SccProductUpgradeCode, SccConfigComponentGuid);

                if (string.IsNullOrEmpty(sccUiConfigPath)) {
                    return Result.Fail("Could not find appsettings.json file path.");
                }

                var portString = windowsApi.GetValueFromJsonAppConfiguration(sccUiConfigPath, SccPortJsonPath);

                if (portString.IsFailed || !int.TryParse(portString.Value, out var port))
                {
                    return Result.Fail("Could not read port from config");
                }

                return Result.Ok(port);
            }
            catch (Exception e)
            {
                Logger.Error(e, "GetSccPortFailedWith: {0}", e.Message);
                return Result.Fail(e.Message);
            }
        }

        private Task PatchSccUrl(string port, IProgress<int> progress, CancellationToken cancellationToken)
        {
            Logger.Verbose("PatchSccUrl");
            return Task.Run(async () =>
            {
                // Without the configuration there is no server name, so neither the shortcut nor
                // the stored URL is changed.
                var cfgResult = await getConfigurationCommand.GetConfigurationAsync(progress, cancellationToken);
                if (cfgResult.IsFailed)
                {
                    Logger.Error("Could not retrieve configuration from database. Skip patch SCC url");
                    return;
                }

                var servername = cfgResult.Value.Servername;

                // The shortcut and registry are patched before the stored URL; a failure in either
                // is only logged and does not stop the next step.
                PatchSccShortcut(servername, port);
                await SetSccUrlInDB(servername, port, progress, cancellationToken);
                return;
            }, cancellationToken);
        }

        private string GenerateSccBaseUrl(string servername, string port)
        {
            return "https://" + servername + ":" + port + "/" + SccBaseUrl + "/";
        }

        private void PatchSccShortcut(string servername, string port)
        {
            Logger.Verbose("PatchSccShortcut");
            var sccUrl = GenerateSccBaseUrl(servername, port);

            var patchResult = windowsApi.PatchShortcutTargetPath(SccShortcutName, sccUrl);
            if (patchResult.IsFailed)
            {
                Logger.Warning("Could not patch start menu shortcut target path");
            }
            // Runs even when the shortcut patch failed; the registry gets the bare server name,
            // not the URL.
            var registryResult = windowsApi.WriteFqdnToRegistry(servername);
            if (registryResult.IsFailed)
            {
                Logger.Warning("Could not write fqdn to registry");
            }
        }

        private Task SetSccUrlInDB(string servername, string port, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            Logger.Verbose("SetSccUrlInDB");
            // A failed Result from the write is logged as a warning and not passed on, so callers
            // never see it.
            return Task.Run(async () =>
            {
                var sccUrl = GenerateSccBaseUrl(servername, port);

                var result = await setConfigurationCommand.SetSccUrlAsync(sccUrl, progress, cancellationToken);
                if (result.IsFailed)
                {
                    Logger.Warning("Could not update SCC url in database");
                }

                return;
            }, cancellationToken);
        }
    }
}
