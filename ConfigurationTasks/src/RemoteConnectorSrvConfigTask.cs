/*
 * Configures the remote connector of the connect service from task parameters. ValidateParameter
 * checks the server name and the certificate mode with its mode-specific inputs. When remote
 * access is enabled, it also checks the four connector and authentication endpoint values and
 * records in remoteAndAuthParameterValid whether endpoints may be written. DoWork depends on that
 * flag, so validation must run first on the same instance. DoWork connects to the configuration
 * store, merges extra TCP forwarding ports into the registry, may delete a custom welcome mail
 * template and saves automatic client certificate settings. It then passes one
 * RemoteConnectorConfig by reference to ConfigureCertificates, which creates certificates or
 * stores manual thumbprints, and then to ConfigureEndpoints, which sets endpoints and the enabled
 * flag and saves the result.
 */
using IpPbx.Configuration.Model.Entities;
using SWConfigDataClientLib;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;

namespace ConfigurationTasks
{
    [ConfigurationTask]
    public class RemoteConnectorSrvConfigTask : IpPbxBaseConfigurationTask
    {
        /// <summary>
        /// Set only by ValidateParameter, and only when remote access is enabled and all four
        /// endpoint values are present, well-formed and not identical. ConfigureEndpoints writes
        /// endpoints only when this is true. It stays false if validation never ran or if all four
        /// values were empty.
        /// </summary>
        private bool remoteAndAuthParameterValid;
        /// <summary>
        /// Filled by ValidateParameter when remote access is not enabled. Keyed by parameter name,
        /// it records whether each endpoint value is present and whether each port is numeric.
        /// </summary>
        private readonly Dictionary<string, bool> parametersPresentAndCorrectFormat = new Dictionary<string, bool>();

        /// <summary>
        /// True only when the parameter is present, non-empty and parses as a boolean true, such as
        /// "True". A missing or unparseable value yields false. An exception, such as a non-string
        /// value failing the cast, is logged and also yields false.
        /// </summary>
        private bool UseWelcomeMailTemplateWithRemoteConnectorAddress
        {
            get
            {
                try
                {
                    if (ParameterPresentAndNotEmpty("UseWelcomeMailTemplateWithRemoteConnectorConfig")
                        && bool.TryParse((string)Parameters["UseWelcomeMailTemplateWithRemoteConnectorConfig"], out bool result))
                    {
                        LogMessage(TraceEventType.Information, "UseWelcomeMailTemplateWithRemoteConnectorConfig={0}", result);
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    LogException(TraceEventType.Error, ex, "Invalid configuration for UseWelcomeMailTemplateWithRemoteConnectorConfig");
                }
                return false;
            }
        }

        /// <summary>
        /// False unless the parameter exists and is a boolean; otherwise its stored value. Read
        /// both when validating auto mode and when creating certificates.
        /// </summary>
        private bool SystemManagedCertificateSecurity
        {
            get
            {
                if (!IsParameterPresent("SystemManagedCertificateSecurity", noLogging: true)) return false;
                if (!IsParameterBoolean("SystemManagedCertificateSecurity")) return false;
                return (bool)Parameters["SystemManagedCertificateSecurity"];
            }
        }

        /// <summary>
        /// Results are combined with &amp;=, so later checks, such as the CertificateMode presence
        /// check, still run and log after an earlier failure. The endpoint branch also sets
        /// remoteAndAuthParameterValid, which DoWork relies on.
        /// </summary>
        public override bool ValidateParameter()
        {
            bool retVal = true;

            LogMessage(TraceEventType.Information, "start...");

            retVal &= IsParameterPresent("IpPbxServerName");
            retVal &= IsParameterPresent("CertificateMode");

            // Remote access counts as enabled only when the parameter is a boolean and its value
            // is true.
            if (IsParameterBoolean("EnableRemoteAccess", noLogging: true) && Convert.ToBoolean(Parameters["EnableRemoteAccess"]))
            {
                // Endpoint validation runs only if the basic checks passed and at least one of the
                // four endpoint values is non-empty. When all four are empty or absent, nothing is
                // checked and remoteAndAuthParameterValid stays false, so stored endpoints are
                // left untouched.
                if (retVal && ((ParameterNotPresentOrEmpty("ConnectorEndpoint") &&
                                ParameterNotPresentOrEmpty("ConnectorPort") &&
                                ParameterNotPresentOrEmpty("AuthenticationEndpoint") &&
                                ParameterNotPresentOrEmpty("AuthenticationPort")) == false))
                {
                    // A partial set fails validation. For example, a connector endpoint and port
                    // without an authentication port makes retVal false.
                    remoteAndAuthParameterValid = ParameterPresentAndNotEmpty("ConnectorEndpoint") && ParameterPresentAndNotEmpty("ConnectorPort") &&
                        ParameterPresentAndNotEmpty("AuthenticationEndpoint") && ParameterPresentAndNotEmpty("AuthenticationPort");

                    if (remoteAndAuthParameterValid)
                    {
                        remoteAndAuthParameterValid = ValidateAddressOf("ConnectorEndpoint") && ValidatePortOf("ConnectorPort") &&
                            ValidateAddressOf("AuthenticationEndpoint") && ValidatePortOf("AuthenticationPort");
                    }

                    if (!remoteAndAuthParameterValid)
                    {
                        LogMessage(TraceEventType.Error, "At least one value of the connector endpoint or authentication endpoint configuration is not valid!");
                    }
                    else
                    {
                        // Example: pbx.example.com with port 443 for both connector and
                        // authentication fails. The same host with ports 443 and 444 passes.
                        remoteAndAuthParameterValid &= EndpointsAreDifferent("Connector", "Authentication");
                        if (!remoteAndAuthParameterValid)
                        {
                            LogMessage(TraceEventType.Error, "ConnectorEndpoint and AuthenticationEndpoint must either differ in address or port!");
                        }
                    }

                    retVal &= remoteAndAuthParameterValid;

                }
            }
            else
            {
                parametersPresentAndCorrectFormat["ConnectorEndpoint"] = ParameterPresentAndNotEmpty("ConnectorEndpoint");
                parametersPresentAndCorrectFormat["ConnectorPort"] = IsParameterNumeric("ConnectorPort", noLogging: true);
                parametersPresentAndCorrectFormat["AuthenticationEndpoint"] = ParameterPresentAndNotEmpty("AuthenticationEndpoint");
                parametersPresentAndCorrectFormat["AuthenticationPort"] = IsParameterNumeric("AuthenticationPort", noLogging: true);
            }

            if (retVal)
            {
                // The comparison is exact and case-sensitive. Only "auto" and "manual" are
                // accepted; any other value, such as "Auto", makes validation fail.
                string certificateMode = (string)Parameters["CertificateMode"];

                if (certificateMode == "auto")
                {
                    retVal &= IsParameterBoolean("GenerateNewRootAndServerCertificates");

                    // A root certificate password is required only when new certificates are
                    // requested and system managed certificate security is off. In that case the
                    // password must also be non-empty.
                    if (retVal && (bool)Parameters["GenerateNewRootAndServerCertificates"] && SystemManagedCertificateSecurity == false)
                    {
                        retVal &= IsParameterPresent("RootCertificatePassword");

                        if (retVal)
                        {
                            retVal &= !string.IsNullOrEmpty((string)Parameters["RootCertificatePassword"]);
                        }
                    }
                }
                else if (certificateMode == "manual")
                {
                    retVal &= IsParameterPresent("RootCertificateThumbprint");
                    retVal &= IsParameterPresent("ServerCertificateThumbprint");

                    // check, it's a thumbprint :-)
                    if (retVal)
                    {
                        string rootThumbprint = (string)Parameters["RootCertificateThumbprint"];
                        string serverThumbprint = (string)Parameters["ServerCertificateThumbprint"];

                        LogMessage(TraceEventType.Information, "RootCertThumbprint   (before):{0} has length of {1}", rootThumbprint, rootThumbprint.Length);
                        LogMessage(TraceEventType.Information, "ServerCertThumbprint (before):{0} has length of {1}", serverThumbprint, serverThumbprint.Length);

                        string pattern = @"[^a-f0-9]";
                        // Each thumbprint is lowercased, then every character outside 0-9 and a-f
                        // is dropped, so "AB:CD 12..." becomes "abcd12...". A valid thumbprint
                        // must leave exactly 40 hex characters. The 5-second timeout bounds each
                        // regex run.
                        rootThumbprint = Regex.Replace(rootThumbprint.ToLower(), pattern, string.Empty, RegexOptions.None, TimeSpan.FromSeconds(5));
                        serverThumbprint = Regex.Replace(serverThumbprint.ToLower(), pattern, string.Empty, RegexOptions.None, TimeSpan.FromSeconds(5));

                        retVal &= rootThumbprint.Length == 40;
                        if (!retVal)
                        {
                            LogMessage(TraceEventType.Error, "RootCertThumbprint (after) has wrong format!", (string)Parameters["RootCertificateThumbprint"]);
                        }

                        LogMessage(TraceEventType.Information, "RootCertThumbprint   (after):{0} has length of {1}", rootThumbprint, rootThumbprint.Length);

                        retVal &= serverThumbprint.Length == 40;
                        if (!retVal)
                        {
                            LogMessage(TraceEventType.Error, "ServerCertThumbprint (after) has wrong format!", (string)Parameters["ServerCertificateThumbprint"]);
                        }

                        LogMessage(TraceEventType.Information, "ServerCertThumbprint (after):{0} has length of {1}", serverThumbprint, serverThumbprint.Length);
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            LogMessage(TraceEventType.Information, "done, result={0}", retVal);
            return retVal;
        }

        /// <summary>
        /// Returns after logging when the connect service is not installed or the configuration
        /// store cannot be reached.
        /// </summary>
        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");

            if (!IpPbxServices.IsInstalled("IpPbxConnectSrv"))
            {
                LogMessage(TraceEventType.Information, "{0} not installed, nothing to do.", "IpPbxConnectSrv");
                return;
            }

            LibManager libManager;
            RemoteConnectorConfig config;
            bool enabledRemoteAccess;
            bool overwriteExistingRemoteAccess;
            bool remoteAccessConfigFound;
            try
            {
                libManager = UtilityMethods.GetDefaultLibManager((string)Parameters["IpPbxServerName"], "", "");
            }
            catch (SWConfigDataSharedLib.Exceptions.SBaseException getConfigDataEx)
            {
                LogException(TraceEventType.Error, getConfigDataEx, "Connection to ConfigDataStore failed!");
                return;
            }

            SWConfigDataClientLib.Proxies.GlobalConfig.GlobalConfigEnum globalConfigEnum = libManager.GetGlobalConfigEnum();

            // Only one of the two port lists is merged, chosen by cloud mode.
            if (IsPowerCloudMode && IsParameterPresent("AdditionalTcpForwardingPortsCloud"))
            {
                ConfigureRemoteConnectorRegistry(Parameters["AdditionalTcpForwardingPortsCloud"].ToString());
            }

            if (!IsPowerCloudMode && IsParameterPresent("AdditionalTcpForwardingPorts", noLogging: true))
            {
                ConfigureRemoteConnectorRegistry(Parameters["AdditionalTcpForwardingPorts"].ToString());
            }

            DeleteCustomWelcomeMailTemplateWithRemoteConnectorAddress(libManager);

            // Set client certificates to automatic in the product DB!
            // BEGIN
            config = globalConfigEnum.GetRemoteConnectorConfig();
            // This first save switches the stored mode to automatic. In manual mode,
            // ConfigureCertificates overwrites it once the thumbprints are set. An invalid mode
            // leaves it automatic.
            config.CertificateMode = CertificateMode.Automatic;
            config.CreateClientCertificatesAutomatically = true;
            globalConfigEnum.SaveRemoteConnectorConfig(config);
            // END

            config = globalConfigEnum.GetRemoteConnectorConfig();
            enabledRemoteAccess = IsParameterBoolean("EnableRemoteAccess", noLogging: true) && Convert.ToBoolean(Parameters["EnableRemoteAccess"]);
            overwriteExistingRemoteAccess = IsParameterBoolean("OverwriteEndpointConfiguration", noLogging: true) && Convert.ToBoolean(Parameters["OverwriteEndpointConfiguration"]);
            // Captured before ConfigureCertificates may reload config. Remote access counts as
            // configured only when both endpoints are stored, which lets ConfigureEndpoints keep
            // the existing Enabled value unless overwriting is requested.
            remoteAccessConfigFound = config.AuthenticationEndpoint != null && config.ConnectorEndpoint != null;

            // Order matters: ConfigureCertificates may replace config with a freshly loaded copy,
            // and ConfigureEndpoints then edits and saves that copy.
            ConfigureCertificates(libManager, ref config);
            ConfigureEndpoints(libManager, enabledRemoteAccess, overwriteExistingRemoteAccess, ref config, remoteAccessConfigFound);

            LogMessage(TraceEventType.Information, "finished");
        }

        /// <summary>
        /// Accepts any value IPAddress.TryParse parses, or a host name matching the regex. The
        /// regex requires a total length of 1 to 254 and labels of up to 63 letters, digits,
        /// underscores or hyphens. A label may not start or end with a hyphen, and no all-digit
        /// label may come before a dot. The name must end in at least two letters.
        /// "pbx.example.com" passes; "pbx-.example.com" and "pbx.local1" fail.
        /// </summary>
        private bool ValidateAddressOf(string parameter)
        {
            Regex regex = new Regex(@"(?=^.{1,254}$)(^(?:(?!\d+\.|-)[a-zA-Z0-9_\-]{1,63}(?<!-)\.?)+(?:[a-zA-Z]{2,})$)");
            string toCheck = (string)Parameters[parameter];
            bool retVal = System.Net.IPAddress.TryParse(toCheck, out _) || regex.IsMatch(toCheck);

            if (!retVal)
            {
                LogMessage(TraceEventType.Error, "{0} is not a FDQN or IP!", parameter);
            }

            return retVal;
        }

        /// <summary>
        /// Accepts numeric values from 1 to 65535 inclusive. Values such as 0 or 65536 fail and are
        /// logged.
        /// </summary>
        private bool ValidatePortOf(string parameter)
        {
            bool retVal = IsParameterNumeric(parameter, noLogging: true) && Enumerable.Range(1, 65535).Contains(Convert.ToInt32(Parameters[parameter]));

            if (!retVal)
            {
                LogMessage(TraceEventType.Error, "{0} is not in range!", parameter);
            }

            return retVal;
        }

        private bool ParameterPresentAndNotEmpty(string parameter)
        {
            return IsParameterPresent(parameter, noLogging: true) && !string.IsNullOrEmpty((string)Parameters[parameter]);
        }

        /// <summary>
        /// True when the parameter is absent, or present with a null or empty value; the inverse of
        /// ParameterPresentAndNotEmpty.
        /// </summary>
        private bool ParameterNotPresentOrEmpty(string parameter)
        {
            return !IsParameterPresent(parameter, noLogging: true) || (IsParameterPresent(parameter, noLogging: true) && string.IsNullOrEmpty((string)Parameters[parameter]));
        }

        /// <summary>
        /// The prefixes build parameter keys; for example, "Connector" reads ConnectorEndpoint and
        /// ConnectorPort. Address and port are compared as strings, ignoring case, and the
        /// endpoints differ if either part differs.
        /// </summary>
        private bool EndpointsAreDifferent(string endpoint1, string endpoint2)
        {
            return string.Compare((string)Parameters[endpoint1 + "Endpoint"], (string)Parameters[endpoint2 + "Endpoint"], StringComparison.OrdinalIgnoreCase) != 0 ||
                string.Compare((string)Parameters[endpoint1 + "Port"], (string)Parameters[endpoint2 + "Port"], StringComparison.OrdinalIgnoreCase) != 0;
        }

        /// <summary>
        /// Maps the validated values "auto" and "manual" to the CertificateMode; any other value
        /// logs an error and leaves certificates unchanged.
        /// </summary>
        private void ConfigureCertificates(LibManager libManager, ref RemoteConnectorConfig config)
        {
            CertificateMode certificateMode = (string)Parameters["CertificateMode"] == "auto" ? CertificateMode.Automatic : CertificateMode.Manual;
            if ((string)Parameters["CertificateMode"] != "auto" && (string)Parameters["CertificateMode"] != "manual")
            {
                LogMessage(TraceEventType.Error, "configured certificate mode: '{0}' is invalid!", (string)Parameters["CertificateMode"]);
                return;
            }

            LogMessage(TraceEventType.Information, "configured certificate mode: '{0}'", certificateMode);

            if (certificateMode == CertificateMode.Automatic)
            {
                // Raises the timeouts for the slow admin calls that follow; the request timeout is
                // 20 seconds, expressed in milliseconds.
                libManager.RequestTimeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds;
                SWConfigDataClientLib.Proxies.Admin.AdminFacade adminFacade = libManager.GetAdminFacade();
                adminFacade.Timeout = 15000;
                LogMessage(TraceEventType.Information, "Root   certificate is available: {0}", adminFacade.IsRootCertificateAvailable());
                LogMessage(TraceEventType.Information, "Server certificate is available: {0}", adminFacade.IsServerCertificateAvailable());

                bool generateNewCertificates = (bool)Parameters["GenerateNewRootAndServerCertificates"];
                if (!generateNewCertificates)
                {
                    // Check if we need to switch from root and server cert to system ManagedCertificateSecurity.
                    // Note: As we need to update the product DB, we use InfoObjects for now!
                    var certInfo = adminFacade.GetRemoteConnectorCertificateInfo();
                    // Forces regeneration when a root certificate exists without managed security,
                    // system managed security is now requested and no user client certificates
                    // exist yet.
                    if (certInfo.RootCert && !certInfo.ManagedCertificateSecurity && SystemManagedCertificateSecurity && certInfo.NumberUserClientCerts == 0)
                    {
                        LogMessage(TraceEventType.Information, "Enabling SystemManagedCertificateSecurity. Existing root and server remote certificate will we recreated.");
                        generateNewCertificates = true;
                    }
                }

                // Without regeneration, an existing root certificate ends the method here and the
                // stored mode stays as DoWork set it. If no root certificate exists, creation goes
                // ahead anyway.
                if (generateNewCertificates == false && adminFacade.IsRootCertificateAvailable())
                {
                    LogMessage(TraceEventType.Information, "Generation of new certificates not wanted!");
                    return;
                }

                string certPWD = (string)Parameters["RootCertificatePassword"];

                // Creation is only queued when this call returns, and user certificates are kept.
                // The loop below waits for the result.
                adminFacade.CreateAllRemoteConnectorCertificates(delteAllUserCertificates: false);
                if (SystemManagedCertificateSecurity)
                {
                    LogMessage(TraceEventType.Information, "Creating root and server certiticate enqeueued with system managed security...");
                }
                else
                {
                    LogMessage(TraceEventType.Information, "Creating root and server certiticate enqeueued...");
                }

                // Polls every 5 seconds for up to 60 rounds, i.e. 300 seconds, which matches the 5
                // minutes in the error. A failing status call is logged, and the loop continues
                // with the last known values.
                int retryCountdown = 60;
                bool rootCertificateExists = false;
                bool serverCertificateExists = false;
                do
                {
                    Thread.Sleep(5000);
                    retryCountdown--;
                    try
                    {
                        serverCertificateExists = adminFacade.IsServerCertificateAvailable();
                        rootCertificateExists = adminFacade.IsRootCertificateAvailable();
                    }
                    catch (Exception ex)
                    {
                        LogMessage(TraceEventType.Warning, "Error on getting certificate status {0} ", ex.Message);
                    }
                    LogMessage(TraceEventType.Information, "Waiting for certiticates root created: {0}, server created {1} ", rootCertificateExists, serverCertificateExists);
                    if (serverCertificateExists && rootCertificateExists)
                    {
                        break;
                    }
                } while (retryCountdown > 0);

                // Only the server certificate flag decides whether the task throws here.
                if (serverCertificateExists == false)
                {
                    throw new Exception("RemoteConnector root and server certificate could not be created within 5 minutes.");
                }

                // Set the new certificate mode in product DB after the certificates are created!
                // BEGIN
                config = libManager.GetGlobalConfigEnum().GetRemoteConnectorConfig();
                // The reloaded config replaces the caller's copy through ref, so
                // ConfigureEndpoints later builds on this saved state.
                config.CertificateMode = certificateMode;
                libManager.GetGlobalConfigEnum().SaveRemoteConnectorConfig(config);
                // END

                LogMessage(TraceEventType.Information, "Root   certificate is created: {0}", adminFacade.IsRootCertificateAvailable());
                LogMessage(TraceEventType.Information, "Server certificate is created: {0}", adminFacade.IsServerCertificateAvailable());
            }
            else if (certificateMode == CertificateMode.Manual)
            {
                // delete all other (generated) root certificate before saving new cert infos
                libManager.GetAdminFacade().DeleteRootCertificate();

                // Normalised as in ValidateParameter, so the stored thumbprints are lowercase
                // 40-character hex strings.
                string rootThumbprint = (string)Parameters["RootCertificateThumbprint"];
                string serverThumbprint = (string)Parameters["ServerCertificateThumbprint"];
                // replace all non hex characters to be sure of onlny having hex characters
                string pattern = @"[^a-f0-9]";
                rootThumbprint = Regex.Replace(rootThumbprint.ToLower(), pattern, string.Empty, RegexOptions.None, TimeSpan.FromSeconds(5));
                serverThumbprint = Regex.Replace(serverThumbprint.ToLower(), pattern, string.Empty, RegexOptions.None, TimeSpan.FromSeconds(5));

                config.RootCertificateThumbprint = rootThumbprint;
                config.ServerCertificateThumbprint = serverThumbprint;

                // Set the new certificate mode in product DB after the certificates are loaded and validated!
                // BEGIN
                config.CertificateMode = certificateMode;
                libManager.GetGlobalConfigEnum().SaveRemoteConnectorConfig(config);
                // END

                Utilities utilities = new Utilities();
                // After saving, the connect service is granted access to the server certificate
                // that matches the normalised thumbprint.
                utilities.GrantServerCertificateAccess("IpPbxConnectSrv", serverThumbprint);
            }
        }

        /// <summary>
        /// Endpoints are written only when remoteAndAuthParameterValid was set by
        /// ValidateParameter; otherwise only Enabled may change. Each endpoint is written when
        /// overwriting is requested or when it does not exist yet, so stored endpoints survive a
        /// rerun without the overwrite flag.
        /// </summary>
        private void ConfigureEndpoints(LibManager libManager, bool enabledRemoteAccess, bool overwriteExistingRemoteAccess, ref RemoteConnectorConfig config, bool remoteAccessConfigFound)
        {
            if (remoteAndAuthParameterValid)
            {
                // Hosts are stored lowercased; for example, "PBX.Example.com" becomes
                // "pbx.example.com".
                string connectorHost = ((string)Parameters["ConnectorEndpoint"]).ToLower();
                int connectorPort = Convert.ToInt32(Parameters["ConnectorPort"]);
                string authenticationHost = ((string)Parameters["AuthenticationEndpoint"]).ToLower();
                int authenticationPort = Convert.ToInt32(Parameters["AuthenticationPort"]);

                if (overwriteExistingRemoteAccess || config.AuthenticationEndpoint == null)
                {
                    if (config.AuthenticationEndpoint == null)
                    {
                        config.AuthenticationEndpoint = new IpPbx.Configuration.Model.Entities.EndPoint();
                    }

                    config.AuthenticationEndpoint.Host = authenticationHost;
                    config.AuthenticationEndpoint.Port = authenticationPort;
                }


                if (overwriteExistingRemoteAccess || config.ConnectorEndpoint == null)
                {
                    if (config.ConnectorEndpoint == null)
                    {
                        config.ConnectorEndpoint = new IpPbx.Configuration.Model.Entities.EndPoint();
                    }

                    config.ConnectorEndpoint.Host = connectorHost;
                    config.ConnectorEndpoint.Port = connectorPort;
                }
            }

            // Enabled changes only on first configuration or when overwriting; otherwise the
            // stored value is kept.
            if (overwriteExistingRemoteAccess || remoteAccessConfigFound == false)
            {
                config.Enabled = enabledRemoteAccess;
            }
            libManager.GetGlobalConfigEnum().SaveRemoteConnectorConfig(config);

            // Reloading puts the saved state into the caller's config reference.
            config = libManager.GetGlobalConfigEnum().GetRemoteConnectorConfig();

            // Write DAC Fx
            new SWConfigDataUpdateLib.UpdateDACFx.Setup().ConfigureHttp();
        }

        /// <summary>
        /// Runs only when the welcome mail template parameter is true. Only the first matching
        /// WelcomeMailTemplate.html entry is deleted; if none is found, nothing happens.
        /// </summary>
        private void DeleteCustomWelcomeMailTemplateWithRemoteConnectorAddress(LibManager libManager)
        {
            if (UseWelcomeMailTemplateWithRemoteConnectorAddress)
            {
                SWConfigDataClientLib.Proxies.Files.FilesFacade filesFacade = libManager.GetFilesFacade();
                SWConfigDataClientLib.Proxies.Files.FileListPrimaryCollection templates = filesFacade.GetFileList("WelcomeMailTemplate.html", SWConfigDataClientLib.Proxies.Files.FileScope.SW_FILE_SCOPE_DEFAULT, SWConfigDataClientLib.Proxies.Files.PreDefinedFileCategory.SW_FILE_PREDEF_CAT_DOCUMENT, 0, false);
                if (templates.Count > 0)
                {
                    filesFacade.DeleteIpPbxFile(templates[0].FileID);
                    LogMessage(TraceEventType.Information, "Custom WelcomeMail Template with Remote Connector deleted.");
                }
            }
        }

        /// <summary>
        /// Merges a comma-separated port list into the TcpForwarding value of the connect service's
        /// options key. For example, stored "712,9100" plus "8080, 712" gives the entries 712, 9100
        /// and 8080.
        /// </summary>
        private void ConfigureRemoteConnectorRegistry(string additionalTcpForwardingPorts)
        {
            LogMessage(TraceEventType.Information, "ConfigureRemoteConnectorRegistry: {0}", additionalTcpForwardingPorts);

            // Each caller passes the list of its mode: the cloud list in cloud mode, the other one
            // otherwise.
            if (IsPowerCloudMode || IsParameterPresent("AdditionalTcpForwardingPorts", noLogging: true))
            {
                var portList = additionalTcpForwardingPorts.Split(',').ToList();
                var key = UtilityMethods.OpenOemServiceOptionsKey("IpPbxConnectSrv", true);
                // Nothing is written when the options key cannot be opened.
                if (key != null)
                {
                    var configuredPorts = key.GetValue("TcpForwarding") as string;
                    if (string.IsNullOrEmpty(configuredPorts))
                    {
                        // A missing or empty stored value is replaced by this built-in list before
                        // merging.
                        configuredPorts = "712,9100,9980|80";
                    }

                    var configuredPortArray = configuredPorts.Split(',');

                    HashSet<string> newList = new HashSet<string>();
                    // Entries are trimmed, and the HashSet drops duplicates, so rerunning with the
                    // same list adds no new entries.
                    configuredPortArray.ToList().ForEach(x => newList.Add(x.Trim()));
                    portList.ForEach(x => newList.Add(x.Trim()));

                    LogMessage(TraceEventType.Information, "ConfigureRemoteConnectorRegistry Old: {0}, New: {1}", string.Join(",", configuredPortArray), string.Join(",", (new List<string>() { string.Join(",", newList) })));
                    key.SetValue("TcpForwarding", string.Join(",", newList));
                    key.Close();
                }
            }
        }
    }
}
