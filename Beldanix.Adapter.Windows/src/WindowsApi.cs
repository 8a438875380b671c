/*
 * Puts the Windows side of the product behind IWindowsApi and reports failures as values instead
 * of exceptions: most methods return a failed Result, while the MSI and app.config readers log and
 * return an empty string. Certificates are loaded from files or generated self-signed, checked for
 * expiry and private key, and their machine key files opened to accounts. A certificate is then
 * bound by thumbprint to an HTTP.sys port along with a URL reservation. Registry values sit under
 * SOFTWARE\<OEM name>\Beldanix, a path computed once in the constructor and shared by the registry
 * methods, which open HKLM through Utilities on each call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using IpPbxConfigUtility;
using Newtonsoft.Json.Linq;
using IpPbx.Certificate;
using Serilog;
using SWConfigDataSharedLib.Config;
using SWConfigDataSharedLib.Win32;

namespace Beldanix.Adapter.Windows
{
    /// <summary>
    /// The Windows work of the Beldanix parts: MSI component paths and private-key access through the
    /// configuration utility, HTTP.sys URL reservations and SSL bindings through HttpConfig, services
    /// and the product's values in the registry, certificate files and the self-signed certificate.
    /// </summary>
    public class WindowsApi : IWindowsApi
    {
        private const string ServicesKeyPath = @"SYSTEM\CurrentControlSet\Services\";
        private const string BeldanixKeyName = "Beldanix";
        private const string InstallationStatesKeyName = "InstallationStates";
        private const string CertificateThumbprintValueName = "CertificateThumbprint";
        private const string FqdnValueName = "Fqdn";
        /// <summary>
        /// A certificate that expires within this many days from now is reported as AlmostExpired
        /// by IsCertificateValid.
        /// </summary>
        private const int AlmostExpiredDays = 30;
        // Stays under the 825 days that clients accept for a TLS server certificate.
        private const int SelfSignedValidityDays = 820;
        /// <summary>
        /// Keys loaded or generated with these flags go to the machine key store, stay there after
        /// the object is disposed and can be exported again, so the certificate can be put into
        /// LocalMachine stores and used by services.
        /// </summary>
        private const X509KeyStorageFlags MachineKeyFlags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable;

        private readonly ILogger logger;
        /// <summary>
        /// Computed once in the constructor; a later change of the OEM name in the settings is not
        /// seen by an existing instance.
        /// </summary>
        private readonly string productKeyPath;

        public WindowsApi(ILogger logger, IAppSettings appSettings)
        {
            this.logger = logger;
            // The product's values lie under HKLM\SOFTWARE\<OEM name>, as the other parts keep them.
            this.productKeyPath = @"SOFTWARE\" + appSettings.GetConfiguration().OemName;
        }

        /// <summary>
        /// For an OEM name of Foo this is SOFTWARE\Foo\Beldanix; thumbprint, FQDN and installation
        /// states are written there, and RemoveRegistryEntries deletes it.
        /// </summary>
        private string BeldanixKeyPath => this.productKeyPath + @"\" + BeldanixKeyName;

        public string GetMsiComponentPath(string upgradeCode, string componentId)
        {
            try
            {
                // A new Utilities object per call forwards its trace messages to this logger.
                return this.CreateUtilities().GetMsiComponentPath(upgradeCode, componentId);
            }
            catch (Exception ex)
            {
                // Without Windows Installer or the product there is no component path.
                this.logger.Warning("Could not get path of MSI component {componentId} of product {upgradeCode}: {errorMessage}", componentId, upgradeCode, ex.Message);
                return string.Empty;
            }
        }

        public string GetValueFromAppConfiguration(string configFilePath, string attribute)
        {
            try
            {
                // A mapped exe configuration opens any .config file by path, not the running
                // program's own.
                var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configFilePath }, ConfigurationUserLevel.None);
                // A missing key and a key with an empty value both give an empty string, as does
                // any error in the catch below.
                return configuration.AppSettings.Settings[attribute]?.Value ?? string.Empty;
            }
            catch (Exception ex)
            {
                this.logger.Error("Could not read {attribute} from {configFilePath}: {errorMessage}", attribute, configFilePath, ex.Message);
                return string.Empty;
            }
        }

        public Result<string> GetValueFromJsonAppConfiguration(string configFilePath, string jsonPath)
        {
            try
            {
                // SelectToken takes a JSON path such as Logging.Level; a string value's ToString
                // gives the raw text without quotes, and an object or array gives its JSON text.
                var token = JToken.Parse(File.ReadAllText(configFilePath)).SelectToken(jsonPath);
                return token == null ? Result.Fail($"{jsonPath} not found in {configFilePath}") : Result.Ok(token.ToString());
            }
            catch (Exception ex)
            {
                return Result.Fail($"Could not read {jsonPath} from {configFilePath}: {ex.Message}");
            }
        }

        /// <summary>
        /// A service is installed when the service control manager has its key in the registry.
        /// </summary>
        public Result<bool> IsServiceInstalled(string serviceName)
        {
            try
            {
                // Only the key under Services is checked, so Ok(false) means not installed, while
                // Fail means the registry could not be read.
                using (var baseKey = Utilities.OpenLocalMachineRegistry())
                using (var serviceKey = baseKey.OpenSubKey(ServicesKeyPath + serviceName))
                {
                    return Result.Ok(serviceKey != null);
                }
            }
            catch (Exception ex)
            {
                return Result.Fail($"Could not check whether service {serviceName} is installed: {ex.Message}");
            }
        }

        public Result AllowAccountToAccessPrivateKey(X509Certificate2 certificate, string accountName)
        {
            try
            {
                // Only RSA keys in the machine key folders are found; a certificate without such a
                // key, or whose key file lies elsewhere, ends in the failure below.
                var keyFile = GetPrivateKeyFile(certificate);
                if (keyFile == null || !keyFile.Exists)
                {
                    return Result.Fail("Cannot find private key file of certificate " + certificate.Thumbprint);
                }

                // The read rule is added to the file's existing ACL and written back, so the other
                // entries stay as they are.
                var security = keyFile.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(new NTAccount(accountName), FileSystemRights.Read, AccessControlType.Allow));
                keyFile.SetAccessControl(security);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                this.logger.Error("Could not allow {accountName} to access the private key: {errorMessage}", accountName, ex.Message);
                return Result.Fail($"Could not allow {accountName} to access the private key: {ex.Message}");
            }
        }

        public Result AllowServiceAccountToAccessPrivateKey(X509Certificate2 certificate, string serviceName)
        {
            try
            {
                // Service name and thumbprint are handed to the configuration utility, which does
                // the granting; its exceptions become a failed Result.
                this.CreateUtilities().GrantServerCertificateAccess(serviceName, certificate.Thumbprint);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                this.logger.Error("Could not allow the account of service {serviceName} to access the private key: {errorMessage}", serviceName, ex.Message);
                return Result.Fail($"Could not allow the account of service {serviceName} to access the private key: {ex.Message}");
            }
        }

        /// <summary>
        /// The personal store of the service's account, opened.
        /// </summary>
        public Result<X509Store> GetServiceStore(string serviceName)
        {
            try
            {
                // Opens the store named service\My in the services location of the system stores,
                // e.g. Svc\My for a service named Svc.
                var handle = Crypt32.CertOpenStore(NativeMethods.CertStoreProvSystem, 0, IntPtr.Zero, NativeMethods.CertSystemStoreServices, serviceName + @"\My");
                if (handle == IntPtr.Zero)
                {
                    return Result.Fail($"Could not open certificate store of service {serviceName}: {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
                }

                // X509Store keeps its own duplicate of the handle.
                var store = new X509Store(handle);
                // Closing this handle right away leaves the store's own copy open; the caller owns
                // the returned store and closes it when done.
                Crypt32.CertCloseStore(handle, 0);
                return Result.Ok(store);
            }
            catch (Exception ex)
            {
                return Result.Fail($"Could not open certificate store of service {serviceName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Reserves https://+:port/baseUrl/ for the account and binds the certificate to the port,
        /// replacing a reservation or binding that is already there.
        /// </summary>
        public Result UpdateCertificate(X509Certificate2 certificate, string baseUrl, int port, NetshBindingAccount bindingAccount = NetshBindingAccount.NetworkAccount)
        {
            try
            {
                string result;
                // An existing reservation is removed first, and only a failed removal stops the
                // update here, so the new reservation carries the account chosen now.
                if (HttpConfig.IsUrlRegistered(true, baseUrl, port, out result) && !HttpConfig.UrlDeleteRegisteration(true, baseUrl, port, out result))
                {
                    return Result.Fail($"Could not remove URL reservation for {baseUrl} on port {port}: {result}");
                }

                // The account comes from ToAccount: NETWORK SERVICE unless another binding account
                // is asked for.
                if (!HttpConfig.UrlRegister(true, baseUrl, port, out result, ToAccount(bindingAccount)))
                {
                    return Result.Fail($"Could not add URL reservation for {baseUrl} on port {port}: {result}");
                }

                // A port without a binding is fine here.
                HttpConfig.DeleteSslCertificate(port, out result);
                // A new application GUID is generated for every binding; the thumbprint selects
                // the certificate.
                if (!HttpConfig.SetSslCertificate(port, Guid.NewGuid(), certificate.Thumbprint, out result))
                {
                    return Result.Fail($"Could not bind certificate {certificate.Thumbprint} to port {port}: {result}");
                }

                this.logger.Verbose("Certificate {thumbprint} bound to port {port} for {baseUrl}", certificate.Thumbprint, port, baseUrl);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail($"Could not update certificate binding on port {port}: {ex.Message}");
            }
        }

        public Result RemoveUrlRegistration(string baseUrl, int port)
        {
            try
            {
                // A false return is turned into an exception so that HttpConfig's message travels
                // inside an ExceptionalError.
                if (!HttpConfig.UrlDeleteRegisteration(true, baseUrl, port, out var result))
                {
                    throw new InvalidOperationException(result);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(new ExceptionalError(ex));
            }
        }

        public Result DeleteSslCertificateBinding(int port)
        {
            try
            {
                // Here a failed delete is reported as an error, while UpdateCertificate ignores
                // the result of the same call.
                if (!HttpConfig.DeleteSslCertificate(port, out var result))
                {
                    throw new InvalidOperationException(result);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(new ExceptionalError(ex));
            }
        }

        public Result<CertificateInfo> GetCertificateInfoFromFile(FileInfo certificateFile, SecureString certPassword)
        {
            // Loaded into the default key set only to read its fields; the object is disposed
            // before returning.
            var loadResult = this.LoadCertificate(certificateFile, certPassword, X509KeyStorageFlags.DefaultKeySet);
            if (loadResult.IsFailed)
            {
                return loadResult.ToResult();
            }

            using (var certificate = loadResult.Value)
            {
                // Name is the simple name, usually the CN; the store fields name the LocalMachine
                // personal store, and InstallationStates starts empty.
                return Result.Ok(new CertificateInfo
                {
                    Name = certificate.GetNameInfo(X509NameType.SimpleName, false),
                    Issuer = certificate.Issuer,
                    Thumbprint = certificate.Thumbprint,
                    ValidUntil = certificate.NotAfter,
                    StoreName = StoreName.My,
                    StoreLocation = StoreLocation.LocalMachine,
                    InstallationStates = new Dictionary<string, InstallationState>()
                });
            }
        }

        /// <summary>
        /// Loads the certificate with its private key into the machine's key store, ready to be put
        /// into the local machine's stores.
        /// </summary>
        public Result<X509Certificate2> GetCertificateFromFile(FileInfo certificateFilePath, SecureString certificateFilePassword)
        {
            return this.LoadCertificate(certificateFilePath, certificateFilePassword, MachineKeyFlags);
        }

        /// <summary>
        /// A PKCS#12 file that cannot be opened without a password is protected; a file of a type
        /// that carries no private key needs none.
        /// </summary>
        public Result<bool> IsCertificatePasswordProtected(FileInfo certificateFile)
        {
            try
            {
                // The content type is read from the file content, not its extension: Unknown means
                // no certificate at all, and any type other than Pfx carries no private key and
                // needs no password.
                var contentType = X509Certificate2.GetCertContentType(certificateFile.FullName);
                if (contentType == X509ContentType.Unknown)
                {
                    return Result.Fail(new BeldanixError(ErrorCode.InvalidCertificateFile, certificateFile.FullName + " is no certificate file"));
                }

                if (contentType != X509ContentType.Pfx)
                {
                    return Result.Ok(false);
                }

                try
                {
                    // Opening a PFX with an empty password succeeds only when no password is set;
                    // the CryptographicException from a wrong password marks it as protected. Any
                    // other exception goes to the outer catch and reports the file as invalid.
                    new X509Certificate2(certificateFile.FullName, string.Empty, X509KeyStorageFlags.DefaultKeySet).Dispose();
                    return Result.Ok(false);
                }
                catch (CryptographicException)
                {
                    return Result.Ok(true);
                }
            }
            catch (Exception ex)
            {
                return Result.Fail(new BeldanixError(ErrorCode.InvalidCertificateFile, $"Could not read {certificateFile.FullName}: {ex.Message}"));
            }
        }

        public Result<CertificateValidationResult> IsCertificateValid(FileInfo certificateFile, SecureString certificatePassword)
        {
            var loadResult = this.LoadCertificate(certificateFile, certificatePassword, X509KeyStorageFlags.DefaultKeySet);
            if (loadResult.IsFailed)
            {
                return loadResult.ToResult();
            }

            using (var certificate = loadResult.Value)
            {
                // The checks run in order: a past NotAfter is Expired even without a private key,
                // and a current certificate without a key is PrivateKeyMissing. Otherwise a
                // NotAfter 10 days ahead gives AlmostExpired and 40 days ahead gives Valid.
                // NotAfter is local time, matching DateTime.Now.
                if (certificate.NotAfter < DateTime.Now)
                {
                    return Result.Ok(CertificateValidationResult.Expired);
                }

                if (!certificate.HasPrivateKey)
                {
                    return Result.Ok(CertificateValidationResult.PrivateKeyMissing);
                }

                return Result.Ok(certificate.NotAfter < DateTime.Now.AddDays(AlmostExpiredDays) ? CertificateValidationResult.AlmostExpired : CertificateValidationResult.Valid);
            }
        }

        /// <summary>
        /// An RSA certificate for TLS servers, valid from yesterday for 820 days, with the subject
        /// CN=subjectName and the given DNS name and IP address (each when given) as alternative
        /// names; its private key lies in the machine's key store.
        /// </summary>
        public Result<X509Certificate2> GenerateSelfSignedCertificate(string subjectName, string subjectAlternativeName, IPAddress subjectAlternativeIpAddress)
        {
            try
            {
                var generator = new X509CertGenerator { ValiditySpan = TimeSpan.FromDays(SelfSignedValidityDays) };
                // Null or blank entries are dropped, so a DNS name with a null IP gives a list of
                // one name, and neither gives an empty list.
                var alternativeNames = new[] { subjectAlternativeName, subjectAlternativeIpAddress?.ToString() }.Where(name => !string.IsNullOrWhiteSpace(name)).ToList();
                generator.SetDistinguishedNames(subjectName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, alternativeNames);
                // The private key is created with MachineKeyFlags, so it stays in the machine key
                // store like a key loaded by GetCertificateFromFile.
                return Result.Ok(generator.CreateSelfSignedCert(MachineKeyFlags));
            }
            catch (Exception ex)
            {
                this.logger.Error("Generating self-signed certificate for {subjectName} failed with: {errorMessage}", subjectName, ex.Message);
                return Result.Fail("Generating self-signed certificate failed with: " + ex.Message);
            }
        }

        public Result WriteCertThumbprintToRegistry(string thumbprint, IDictionary<string, InstallationState> installationStates)
        {
            try
            {
                using (var baseKey = Utilities.OpenLocalMachineRegistry())
                using (var beldanixKey = baseKey.CreateSubKey(this.BeldanixKeyPath))
                {
                    beldanixKey.SetValue(CertificateThumbprintValueName, thumbprint);
                    // The states subkey is deleted and rebuilt, so states missing from the
                    // dictionary disappear; passing false keeps an absent subkey from throwing.
                    beldanixKey.DeleteSubKeyTree(InstallationStatesKeyName, false);
                    using (var statesKey = beldanixKey.CreateSubKey(InstallationStatesKeyName))
                    {
                        foreach (var installationState in installationStates)
                        {
                            // Each state is stored as a string value named by its dictionary key,
                            // holding the enum member's name.
                            statesKey.SetValue(installationState.Key, installationState.Value.ToString());
                        }
                    }
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail("Could not write certificate thumbprint to registry: " + ex.Message);
            }
        }

        public Result WriteFqdnToRegistry(string fqdn)
        {
            try
            {
                using (var baseKey = Utilities.OpenLocalMachineRegistry())
                using (var beldanixKey = baseKey.CreateSubKey(this.BeldanixKeyPath))
                {
                    // RegistryKey.SetValue throws on a null value, so a null FQDN is stored as an
                    // empty string.
                    beldanixKey.SetValue(FqdnValueName, fqdn ?? string.Empty);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail("Could not write FQDN to registry: " + ex.Message);
            }
        }

        /// <summary>
        /// Points the start menu shortcut of that name (in any folder of the common start menu) at
        /// the target, through the Windows Script Host shell.
        /// </summary>
        public Result PatchShortcutTargetPath(string shortcutName, string targetPath)
        {
            try
            {
                var startMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
                // The shortcut name is a file search pattern matched in every subfolder of the
                // common start menu, e.g. App.lnk; the first match wins, and a missing start menu
                // folder counts as not found.
                var shortcut = Directory.Exists(startMenu) ? Directory.GetFiles(startMenu, shortcutName, SearchOption.AllDirectories).FirstOrDefault() : null;
                if (shortcut == null)
                {
                    return Result.Fail($"Shortcut {shortcutName} not found in {startMenu}");
                }

                // WScript.Shell is created late-bound through its ProgID and throws when it is not
                // registered; CreateShortcut on an existing path opens that shortcut, and Save
                // writes the new target back into it.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
                dynamic link = shell.CreateShortcut(shortcut);
                link.TargetPath = targetPath;
                link.Save();
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail($"Could not patch shortcut {shortcutName}: {ex.Message}");
            }
        }

        public Result RemoveRegistryEntries()
        {
            try
            {
                using (var baseKey = Utilities.OpenLocalMachineRegistry())
                {
                    // Only the Beldanix subkey goes, not the product key above it; false lets an
                    // absent key count as removed.
                    baseKey.DeleteSubKeyTree(this.BeldanixKeyPath, false);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail("Could not remove registry entries: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads a value below the product's key; a missing value reads as null.
        /// </summary>
        public Result<string> ReadStringFromRegistry(string relativeSubkeyPath, string keyname)
        {
            try
            {
                using (var baseKey = Utilities.OpenLocalMachineRegistry())
                using (var key = baseKey.OpenSubKey(this.productKeyPath + @"\" + relativeSubkeyPath))
                {
                    // A missing key fails, a missing value gives Ok(null), and a value that is not
                    // a string also reads as null because of the as cast.
                    return key == null
                        ? Result.Fail($"Registry key {this.productKeyPath}\\{relativeSubkeyPath} not found")
                        : Result.Ok(key.GetValue(keyname) as string);
                }
            }
            catch (Exception ex)
            {
                return Result.Fail($"Could not read {keyname} from registry: {ex.Message}");
            }
        }

        public Result<string> GetCertificateThumbprint(int port)
        {
            try
            {
                var certificate = HttpConfig.GetSslCertificate(port, out _, out var result);
                // A port without a bound certificate gives null and fails with the message
                // HttpConfig reports.
                return certificate == null ? Result.Fail($"No certificate bound to port {port}: {result}") : Result.Ok(certificate.Thumbprint);
            }
            catch (Exception ex)
            {
                return Result.Fail($"Could not read certificate binding of port {port}: {ex.Message}");
            }
        }

        private static NTAccount ToAccount(NetshBindingAccount bindingAccount)
        {
            // Any value other than the two named accounts, NetworkAccount included, maps to
            // NETWORK SERVICE.
            switch (bindingAccount)
            {
                case NetshBindingAccount.LocalServiceAccount:
                    return new NTAccount(@"NT AUTHORITY\LOCAL SERVICE");
                case NetshBindingAccount.LocalSystem:
                    return new NTAccount(@"NT AUTHORITY\SYSTEM");
                default:
                    return new NTAccount(@"NT AUTHORITY\NETWORK SERVICE");
            }
        }

        /// <summary>
        /// The key file of the machine key of the certificate: CAPI keys under RSA\MachineKeys, CNG
        /// keys under Keys.
        /// </summary>
        private static FileInfo GetPrivateKeyFile(X509Certificate2 certificate)
        {
            // CommonApplicationData\Microsoft\Crypto, e.g. C:\ProgramData\Microsoft\Crypto on a
            // default install; only the machine key folders below it are looked in.
            var cryptoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "Crypto");
            using (var privateKey = certificate.GetRSAPrivateKey())
            {
                // GetRSAPrivateKey gives null for a non-RSA certificate or one without a key,
                // which falls through to default; a CNG key without a unique name also returns
                // null. The key object is disposed afterwards, and the FileInfo keeps only the
                // path.
                switch (privateKey)
                {
                    case RSACryptoServiceProvider rsaCryptoServiceProvider:
                        return new FileInfo(Path.Combine(cryptoFolder, "RSA", "MachineKeys", rsaCryptoServiceProvider.CspKeyContainerInfo.UniqueKeyContainerName));
                    case RSACng rsaCng when rsaCng.Key.UniqueName != null:
                        return new FileInfo(Path.Combine(cryptoFolder, "Keys", rsaCng.Key.UniqueName));
                    default:
                        return null;
                }
            }
        }

        private Result<X509Certificate2> LoadCertificate(FileInfo certificateFile, SecureString password, X509KeyStorageFlags flags)
        {
            try
            {
                // Any failure, such as a null file, a wrong password or a damaged file, becomes an
                // InvalidCertificateFile error; the null-conditional keeps the log and the message
                // from throwing again for a null file.
                return Result.Ok(new X509Certificate2(certificateFile.FullName, password, flags));
            }
            catch (Exception ex)
            {
                this.logger.Error("Could not load certificate from {path}: {errorMessage}", certificateFile?.FullName, ex.Message);
                return Result.Fail(new BeldanixError(ErrorCode.InvalidCertificateFile, $"Could not load certificate from {certificateFile?.FullName}: {ex.Message}"));
            }
        }

        private Utilities CreateUtilities()
        {
            var utilities = new Utilities();
            // Trace messages of the utility, with any exception, go to this logger at Verbose
            // level; each call gets a fresh utility, so handlers never pile up on one object.
            utilities.TraceMessage += (sender, e) => this.logger.Verbose(e.Exception, "{methodName}: {message}", e.MethodName, e.Message);
            return utilities;
        }
    }
}
