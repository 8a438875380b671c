/*
 * Provisions a certificate for the email service. It checks that the service is installed and
 * finds the service's XML config file through its MSI component. It then adds the certificate to
 * LocalMachine\My, writes the thumbprint into the config file, and grants the service account
 * access to the private key. Deprovisioning removes the certificate from the store and blanks the
 * thumbprint in the config file. Lookup reads the thumbprint back from that same file. Each step
 * reports problems as FluentResults failures rather than throwing; only the private helpers catch
 * exceptions.
 */
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Beldanix.Adapter.CertProvisioning
{
    public class CertificateProvisioningEmailService : CertificateProvisioningBase
    {
        private const string EmailServiceName = "IpPbx.EMailSrv";
        /// <summary>
        /// Used together with the upgrade code to ask the Windows API for the config file's
        /// installed path.
        /// </summary>
        private const string ConfigFileComponentGuid = "{E35F7D6A-9D60-4D9F-9A91-48197B009208}";
        private const string EmailServiceUpgradeCode = "{F8E5535B-4C00-11D3-80BC-00105A653379}";
        /// <summary>
        /// Used as an element name, not an attribute, when the thumbprint element has to be
        /// created.
        /// </summary>
        private const string CertificateThumbprintAttribute = "CertificateThumbprint";

        private readonly IWindowsApi windowsApi;

        public CertificateProvisioningEmailService(ILogger logger, IWindowsApi windowsApi) : base(logger, IpPbxServices.EmailService)
        {
            this.windowsApi = windowsApi;
        }

        /// <summary>
        /// Steps run in a fixed order, and each one gates the next. If the config path cannot be
        /// found, the result is NotInstalled even though the service exists, and no certificate is
        /// added.
        /// </summary>
        public override Task<Result<InstallationState>> ProvisionAsync(
            X509Certificate2 certificate,
            IProgress<int>? progress,
            CancellationToken cancellationToken
        ) => Task.Run(() =>
        {
            Logger.Verbose("ProvisionAsync for EmailService");
            var isServiceInstalled = windowsApi.IsServiceInstalled(EmailServiceName);
            if (isServiceInstalled.IsFailed)
            {
                return isServiceInstalled.ToResult();
            }

            if (!isServiceInstalled.Value)
            {
                return Result.Ok(InstallationState.NotInstalled);
            }

            var configFilePath = windowsApi.GetMsiComponentPath(EmailServiceUpgradeCode, ConfigFileComponentGuid);
            if (string.IsNullOrWhiteSpace(configFilePath))
            {
                return Result.Ok(InstallationState.NotInstalled);
            }

            var addCertResult = AddEmailServiceCertificate(certificate, configFilePath);
            if (addCertResult.IsFailed)
            {
                return addCertResult;
            }

            return Result.Ok(InstallationState.Installed);
        }, cancellationToken);

        /// <summary>
        /// A missing config path counts as success, because there is nothing left to clear. A store
        /// removal failure stops the method before the config file is touched.
        /// </summary>
        public override async Task<Result> DeprovisionAsync(
            string certificateThumbprint,
            IProgress<int>? progress,
            CancellationToken cancellationToken)
        {
            Logger.Verbose("DeprovisionAsync for EmailService");

            var res = await RemoveCertificateFromStore(certificateThumbprint, progress, cancellationToken);
            if (res.IsFailed)
            {
                return res;
            }

            var configFilePath = windowsApi.GetMsiComponentPath(EmailServiceUpgradeCode, ConfigFileComponentGuid);
            if (string.IsNullOrWhiteSpace(configFilePath))
            {
                Logger.Information("EmailService config file not found -> skip further de-provisioning steps.");
                return Result.Ok();
            }
            var removeConfigResult = RemoveCertificateFromConfig(configFilePath);
            return removeConfigResult.IsFailed ? removeConfigResult : Result.Ok();
        }

        /// <summary>
        /// Returns an empty string, never a failure, when the path is blank, the file is missing,
        /// the element is absent or blank, or reading throws.
        /// </summary>
        public override Task<Result<string>> GetProvisionedCertificateThumbprintAsync(
            IProgress<int>? progress,
            CancellationToken cancellationToken) => Task.Run(() =>
            {
                // Get config file path
                var configFilePath = windowsApi.GetMsiComponentPath(EmailServiceUpgradeCode, ConfigFileComponentGuid);
                if (string.IsNullOrWhiteSpace(configFilePath))
                {
                    return Result.Ok(string.Empty);
                }

                // Read thumbprint from config file
                return Result.Ok(GetCertificateThumbprintFromConfig(configFilePath) ?? string.Empty);
            }, cancellationToken);

        /// <summary>
        /// If the config update fails, the certificate has already been added and stays in the
        /// store. Exceptions from any of the three steps, including a config step, are reported
        /// with the store message.
        /// </summary>
        private Result AddEmailServiceCertificate(X509Certificate2 certificate, string configFilePath)
        {
            Logger.Verbose("AddEmailServiceCertificate");

            if (certificate == null)
            {
                Logger.Error("Please provide a valid X509Certificate2 certificate.");
                return Result.Fail("Please provide a valid X509Certificate2 certificate.");
            }

            try
            {
                // Add certificate to LocalMachine\My store
                using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                {
                    store.Add(certificate);
                }
                store.Close();

                // Update config file with certificate thumbprint
                var configUpdateResult = UpdateCertificateThumbprintInConfig(configFilePath, certificate.Thumbprint);
                if (configUpdateResult.IsFailed)
                {
                    return configUpdateResult;
                }

                // Allow service account to access private key
                var res = windowsApi.AllowServiceAccountToAccessPrivateKey(certificate, EmailServiceName);
                return res.IsFailed ? res : Result.Ok();
            }
            catch (Exception ex)
            {
                Logger.Error("Could not add certificate to personal local store. Failed with: {errorMessage}", ex.Message);
                return Result.Fail("Could not add certificate to personal local store. Failed with: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the text of the first CertificateThumbprint element anywhere in the document.
        /// If there is none, it appends a new element under the first configuration element. If
        /// neither exists, the file is saved unchanged and Ok is still returned.
        /// </summary>
        private Result UpdateCertificateThumbprintInConfig(string configFilePath, string thumbprint)
        {
            try
            {
                if (!File.Exists(configFilePath))
                {
                    Logger.Warning("Configuration file does not exist: {configFilePath}", configFilePath);
                    return Result.Fail($"Configuration file does not exist: {configFilePath}");
                }

                // A null XmlResolver stops the parser from fetching external resources named in
                // the file.
                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(configFilePath);

                var certificateThumbprintNode = xmlDoc.SelectSingleNode("//CertificateThumbprint");
                if (certificateThumbprintNode != null)
                {
                    certificateThumbprintNode.InnerText = thumbprint;
                }
                else
                {
                    var configurationNode = xmlDoc.SelectSingleNode("//configuration");
                    if (configurationNode != null)
                    {
                        var newElement = xmlDoc.CreateElement(CertificateThumbprintAttribute);
                        newElement.InnerText = thumbprint;
                        configurationNode.AppendChild(newElement);
                    }
                }

                xmlDoc.Save(configFilePath);
                Logger.Information("Updated certificate thumbprint in configuration file: {configFilePath}", configFilePath);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to update configuration file with certificate thumbprint: {errorMessage}", ex.Message);
                return Result.Fail("Failed to update configuration file with certificate thumbprint: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the update, a missing file counts as success here. The element is kept with empty
        /// text rather than removed, and the file is saved only when the element exists.
        /// </summary>
        private Result RemoveCertificateFromConfig(string configFilePath)
        {
            try
            {
                if (!File.Exists(configFilePath))
                {
                    Logger.Warning("Configuration file does not exist: {configFilePath}", configFilePath);
                    return Result.Ok();
                }

                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(configFilePath);

                var certificateThumbprintNode = xmlDoc.SelectSingleNode("//CertificateThumbprint");
                if (certificateThumbprintNode != null)
                {
                    certificateThumbprintNode.InnerText = string.Empty;
                    xmlDoc.Save(configFilePath);
                    Logger.Information("Cleared certificate thumbprint in configuration file: {configFilePath}", configFilePath);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to remove certificate thumbprint from configuration file: {errorMessage}", ex.Message);
                return Result.Fail("Failed to remove certificate thumbprint from configuration file: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null for a missing file, a missing or whitespace-only element, or any read
        /// error. Callers map null to an empty string.
        /// </summary>
        private string? GetCertificateThumbprintFromConfig(string configFilePath)
        {
            try
            {
                if (!File.Exists(configFilePath))
                {
                    Logger.Warning("Configuration file does not exist: {configFilePath}", configFilePath);
                    return null;
                }

                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(configFilePath);

                var certificateThumbprintNode = xmlDoc.SelectSingleNode("//CertificateThumbprint");
                if (certificateThumbprintNode != null && !string.IsNullOrWhiteSpace(certificateThumbprintNode.InnerText))
                {
                    return certificateThumbprintNode.InnerText;
                }

                return null;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to read certificate thumbprint from configuration file: {errorMessage}", ex.Message);
                return null;
            }
        }
    }
}
