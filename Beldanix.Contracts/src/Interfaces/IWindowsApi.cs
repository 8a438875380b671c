using FluentResults;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    /// <summary>
    /// Windows operations: MSI lookups, config reads, services, certificate stores, HTTP.sys
    /// bindings and registry.
    /// </summary>
    public interface IWindowsApi
    {
        /// <summary>
        /// Gets the installdir of a MSI component.
        /// </summary>
        /// <param name="upgradeCode">The upgrade code of the MSI to query.</param>
        /// <param name="componentId">The component id of the MSI to query.</param>
        string GetMsiComponentPath(string upgradeCode, string componentId);

        /// <summary>
        /// Gets a value from an application configuration section.
        /// </summary>
        /// <param name="configFilePath">The path to the configuration file.</param>
        /// <param name="attribute">The attribute/name to get the value for.</param>
        string GetValueFromAppConfiguration(string configFilePath, string attribute);

        /// <summary>
        /// Unlike the XML reader above, this wraps failures in a Result.
        /// </summary>
        Result<string> GetValueFromJsonAppConfiguration(string configFilePath, string jsonPath);

        /// <summary>
        /// Checks if the given service is installed.
        /// </summary>
        /// <param name="serviceName">The service name to check.</param>
        Result<bool> IsServiceInstalled(string serviceName);

        /// <summary>
        /// Allows the service account to access the private key of the certificate.
        /// </summary>
        /// <param name="certificate">The certificate to allow access for.</param>
        /// <param name="accountName">The windows account name.</param>
        Result AllowAccountToAccessPrivateKey(X509Certificate2 certificate, string accountName);

        /// <summary>
        /// Allows the service account to access the private key of the certificate.
        /// </summary>
        /// <param name="certificate">The certificate to allow access for.</param>
        /// <param name="serviceName">The service name.</param>
        Result AllowServiceAccountToAccessPrivateKey(X509Certificate2 certificate, string serviceName);

        /// <summary>
        /// Opens the store of the named service's account.
        /// </summary>
        Result<X509Store> GetServiceStore(string serviceName);

        /// <summary>
        /// Updates the certificate given by its thumbprint for the given Url and port.
        /// </summary>
        /// <param name="certificate">The certificate to provision.</param>
        /// <param name="baseUrl">The base URL to provision.</param>
        /// <param name="port">The port to provision.</param>
        /// <param name="bindingAccount">The account to update, i.e. network account is the usual for services</param>
        Result UpdateCertificate(X509Certificate2 certificate, string baseUrl, Int32 port, NetshBindingAccount bindingAccount = NetshBindingAccount.NetworkAccount);

        /// <summary>
        /// Removes the URL registration for the given IP address and port.
        /// </summary>
        /// <param name="baseUrl">The base URL to remove.</param>
        /// <param name="port">The port to remove.</param>
        /// <remarks>
        /// The error handling is simple. If removal fails, an Exception is thrown and wrapped into a Result.
        /// </remarks>
        Result RemoveUrlRegistration(string baseUrl, int port);

        /// <summary>
        /// Deletes the SSL certificate binding given by the port.
        /// </summary>
        /// <param name="port">The port to delete.</param>
        Result DeleteSslCertificateBinding(Int32 port);

        Result<CertificateInfo> GetCertificateInfoFromFile(System.IO.FileInfo certificateFile, SecureString certPassword);
        Result<X509Certificate2> GetCertificateFromFile(System.IO.FileInfo certificateFilePath, SecureString certificateFilePassword);
        /// <summary>
        /// Checked before asking for a password, so files without one need no prompt.
        /// </summary>
        Result<bool> IsCertificatePasswordProtected(System.IO.FileInfo certificateFile);
        /// <summary>
        /// Gives expiry and private key state; AlmostExpired is separate from Expired.
        /// </summary>
        Result<CertificateValidationResult> IsCertificateValid(System.IO.FileInfo certificateFile, SecureString certificatePassword);

        /// <summary>
        /// Name and IP alternatives are set in one call, matching
        /// CertificateSubjectAlternativeNames.
        /// </summary>
        Result<X509Certificate2> GenerateSelfSignedCertificate(string subjectName, string subjectAlternativeName,
            IPAddress subjectAlternativeIpAddress);
        /// <summary>
        /// Saves the thumbprint together with the per-service install states.
        /// </summary>
        Result WriteCertThumbprintToRegistry(string thumbprint, IDictionary<string, InstallationState> installationStates);
        Result WriteFqdnToRegistry(string fqdn);
        Result PatchShortcutTargetPath(string shortcutName, string targetPath);
        Result RemoveRegistryEntries();
        Result<string> ReadStringFromRegistry(string relativeSubkeyPath, string keyname);
        /// <summary>
        /// Reads which certificate is bound to the port, the reverse of UpdateCertificate.
        /// </summary>
        Result<string> GetCertificateThumbprint(Int32 port);
    }
}
