/*
 * Configures an installed IpPbxSrv server during setup. It checks the unattended parameters, then
 * fills defaults into the server's configuration database through a LibManager, patches the CDS
 * service XML config on disk and sets a registry value naming the calendar access COM component.
 * ValidateParameter and DoWork both do nothing when IpPbxSrv is not installed. DoWork creates the
 * default calling rights profiles first, then the single global config entry, the portal URI
 * items, the CDS config patch and the SIP transport mode; after that, in power cloud mode, it asks
 * CDS to refresh firmware data from FIS. Most database defaults are written only when the entry is
 * new or the field is null or blank, so running the task again keeps values an administrator has
 * changed, and most steps log their errors and go on, while the FIS update throws an
 * IpPbxConfigTaskException on any failure.
 */
namespace ConfigurationTasks
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Mail;
    using System.Security.Authentication;
    using System.Text;
    using System.Xml.Linq;
    using IpPbxConfigUtility;
    using IpPbxConfigurationEngine;
    using SWConfigDataClientLib;
    using SWConfigDataClientLib.Data;
    using SWConfigDataClientLib.Proxies.DCF;
    using SWConfigDataClientLib.Proxies.GlobalConfig;
    using SWConfigDataSharedLib;
    using SWConfigDataSharedLib.Exceptions;
    using SWConfigDataSharedLib.Globalization;
    using SWConfigDataUpdateLib.UpdateDACFx;

    /// <summary>
    /// Configurationtask to configure the ippbx server
    /// </summary>
    [ConfigurationTask]
    public class IpPbxSrvConfigTask : IpPbxBaseConfigurationTask
    {
        /// <summary>
        /// File name of the CDS service config that PatchCdsConfig looks for in the folder where
        /// the component below is installed.
        /// </summary>
        private const string ConfigFileName = "IpPbxCDSService.exe.config";
        /// <summary>
        /// First key level under which the IDs of the default access profiles are stored and read
        /// back in the global config items, e.g. Setup/AccessProfile/AllCallsId.
        /// </summary>
        private const string SetupGlobalConfigSectionName = "Setup";
        /// <summary>
        /// MSI component ID used with the UpgradeCode parameter to find the install folder of the
        /// CDS config file; it is passed in the "B" format, with braces.
        /// </summary>
        private readonly Guid configFileComponentGuid = new Guid("{B3CA9657-4C4C-44F4-BB25-ADDB14B3871F}");

        /// <summary>
        /// Check if configuration task can run.
        /// </summary>
        /// <returns>True if configuration task can run without issues, false otherwise</returns>
        public override bool ValidateParameter()
        {
            this.LogMessage(TraceEventType.Information, "start...");

            // if IpPbxSrv isn't installed, leave early
            if (!IpPbxServices.IsInstalled("IpPbxSrv"))
            {
                // A missing IpPbxSrv counts as valid, so setup is not blocked; DoWork skips the
                // task the same way.
                return true;
            }

            bool result = true;
            // The &= operator does not short-circuit, so every check runs and logs its own error
            // even after an earlier one has failed. LocationCountryCode must be numeric within 0
            // to 999.
            result &= this.IsParameterNumeric("LocationCountryCode", 0, 999, false);
            result &= this.IsParameterPresent("DefaultSkinFileName");
            result &= this.IsParameterPresent("DefaultHoldmusicFile");
            result &= this.IsParameterPresent("DefaultChargingUnitCurrency");
            result &= this.IsParameterPresent("DefaultChargingUnitValue");

            // DefaultTransportMode is optional, and an empty value is accepted as well.
            if (this.Parameters.ContainsKey("DefaultTransportMode"))
            {
                string transportMode = this.Parameters["DefaultTransportMode"].ToString().ToUpperInvariant().Trim();
                // The value is upper-cased and trimmed before it is checked, so " udp" passes.
                // DoWork writes it in the same form.
                if (transportMode != string.Empty && !transportMode.Equals("UDP") && !transportMode.Equals("TCP"))
                {
                    this.LogMessage(TraceEventType.Error, "Parameter 'DefaultTransportMode' has invalid value: '{0}'. Valid values are 'TCP','UDP' or leave empty.", transportMode);
                    result = false;
                }
            }

            this.LogMessage(TraceEventType.Information, "done, result={0}", result);
            return result;
        }

        /// <summary>
        /// run stuff
        /// set all needed stuff in CDS and MMJMFileAndServers
        /// </summary>
        protected override void DoWork()
        {
            this.LogMessage(TraceEventType.Information, "starting");

            // if IpPbxSrv isn't installed, leave early
            if (!IpPbxServices.IsInstalled("IpPbxSrv"))
            {
                this.LogMessage(TraceEventType.Information, "{0} is not installed, skip this task.", "IpPbxSrv");
                return;
            }

            try
            {
                // IpPbxServerName is read without a presence check. The LibManager built here is
                // shared by the steps below but not by the FIS update, which builds its own.
                LibManager libManager = UtilityMethods.GetDefaultLibManager((string)this.Parameters["IpPbxServerName"], string.Empty, string.Empty);

                // The rights profiles are created before the global config entry is written. Each
                // of these steps catches the errors it expects internally, so such a failure in
                // one still lets the next one run.
                this.WriteDefaultRightsProfiles(libManager);
                this.WriteGlobalConfig(libManager);
                this.SetGlobalConfigItemsPortalUri(libManager);
                // The CDS config is patched here, ahead of UpdateDcfFirmwareInfosFromFis further
                // down.
                this.PatchCdsConfig();

                // The key decides whether the transport mode is written at all. An empty value,
                // which ValidateParameter allows, is written as an empty string, while a missing
                // key leaves the stored item unchanged.
                if (this.Parameters.ContainsKey("DefaultTransportMode"))
                {
                    GlobalConfigItems gcsObject = libManager.GetGlobalConfigItems();
                    string defaultTransportMode = ((string)this.Parameters["DefaultTransportMode"]).ToUpperInvariant().Trim();
                    this.LogMessage(TraceEventType.Information, "DefaultTransportMode: '{0}'", defaultTransportMode);
                    // Stored under Client/SIP/DefaultTransportMode as "UDP", "TCP" or empty; e.g.
                    // a parameter " tcp" becomes "TCP".
                    gcsObject.WriteGlobalConfigItem("Client", "SIP", "DefaultTransportMode", defaultTransportMode);
                }
            }
            catch (SBaseException sEx)
            {
                // Only SBaseException is caught here, for example from building the LibManager,
                // and it skips the rest of the block; the steps after this block still run.
                this.LogException(TraceEventType.Error, sEx, "Could not connect to ippbx server");
            }

            // Runs outside the try above, so its IpPbxConfigTaskException leaves DoWork, and
            // SetExchangeAccessComComponent is then not reached.
            this.UpdateDcfFirmwareInfosFromFis();

            this.SetExchangeAccessComComponent();

            this.LogMessage(TraceEventType.Information, "finished");
        }

        /// <summary>
        /// Send mail.
        /// </summary>
        /// <returns>True/False</returns>
        internal bool SendTestEMail()
        {
            // Without an authentication user both stay empty, and no credentials are set on the
            // client.
            string authUser = string.Empty;
            string authPassword = string.Empty;

            if (this.IsParameterPresent("SMTPServerAuthenticationUser"))
            {
                authUser = (string)this.Parameters["SMTPServerAuthenticationUser"];
                // The password is read only together with the user name.
                authPassword = (string)this.Parameters["SMTPServerAuthenticationPassword"];
            }

            try
            {
                // The client is disposed after the single send.
                using (var client = new SmtpClient((string)this.Parameters["SMTPServerName"]))
                {
                    string from = (string)this.Parameters["SMTPServerFromAddress"];
                    string subject = Properties.Resources.SMTPTestEMailSubject;
                    string body = Properties.Resources.SMTPTestEMailBody;
                    this.LogMessage(TraceEventType.Information, "Send test mail SMTP server='{0}', From='{1}', To='{2}', Subject='{3}' ", this.Parameters["SMTPServerName"], from, from, subject);
                    if (!string.IsNullOrEmpty(authUser))
                    {
                        // The password is logged only as asterisks of the same length; e.g. "abc"
                        // appears as "***".
                        this.LogMessage(TraceEventType.Information, "Send test mail using SMTP AUTH Username='{0}', Password='{1}' ", authUser, new string('*', authPassword.Length));
                        client.Credentials = new NetworkCredential(authUser, authPassword);
                    }

                    // The mail goes from the configured from address to that same address.
                    client.Send(from, from, subject, body);
                }

                return true;
            }
            catch (SmtpException ex)
            {
                this.LogException(TraceEventType.Warning, ex, "Sending test mail failed.");
                // Only SMTP failures turn into false. Other exceptions, such as one for a badly
                // formatted address, leave the method.
                return false;
            }
        }

        /// <summary>
        /// Patches CDS config to make sure required fis parameters are up to date before make calls to fis.
        /// </summary>
        private void PatchCdsConfig()
        {
            // Without UpgradeCode the install folder cannot be located, so the file is left
            // untouched.
            if (!this.IsParameterPresent("UpgradeCode"))
            {
                this.LogMessage(TraceEventType.Information, "UpgradeCode parameter not present in unattended xml");

                return;
            }

            // The folder comes from the MSI component registered for that upgrade code; an empty
            // result means the component was not found.
            string installLocation = UtilityMethodsTask.GetComponentPath((string)this.Parameters["UpgradeCode"], this.configFileComponentGuid.ToString("B"));

            if (string.IsNullOrEmpty(installLocation))
            {
                this.LogMessage(TraceEventType.Information, "Config file path not found.");

                return;
            }

            try
            {
                var cdsServiceConfig = new FileInfo(Path.Combine(installLocation, ConfigFileName));

                // A missing file or malformed XML throws here and lands in the catch below, which
                // only logs.
                var doc = XDocument.Load(cdsServiceConfig.FullName);
                this.LogMessage(TraceEventType.Information, "Updating {0} ...", cdsServiceConfig.FullName);

                // Starts true and is AND-ed with each SetWebServiceLibSetting result, so the
                // document is saved only when every attempted update succeeded. If neither
                // parameter is present, it stays true and the unchanged document is written back.
                bool saveChanges = true;

                if (this.IsParameterPresent("Cloud.Fis.Api.Url", true))
                {
                    // cdsServiceConfig.Name is the bare file name, not the full path.
                    saveChanges &= this.SetWebServiceLibSetting(
                        cdsServiceConfig.Name,
                        doc,
                        "Common_FirmwareInfoService_Url",
                        this.Parameters["Cloud.Fis.Api.Url"].ToString());
                }

                if (this.IsParameterPresent("Fis.InstanceId", true))
                {
                    saveChanges &= this.SetWebServiceLibSetting(
                        cdsServiceConfig.Name,
                        doc,
                        "InstanceId",
                        this.Parameters["Fis.InstanceId"].ToString());
                }

                if (saveChanges)
                {
                    // SaveOptions.None writes the file indented.
                    doc.Save(cdsServiceConfig.FullName, SaveOptions.None);
                }
                else
                {
                    // The document is not saved at all here, so a setting that did succeed is
                    // discarded as well.
                    this.LogMessage(TraceEventType.Error, "Could not patch Common_FirmwareInfoService_Url in CDS config.");
                }
            }
            catch (Exception ex)
            {
                this.LogException(TraceEventType.Error, ex, "Could not patch CDS config file. Failed with " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the global configuration in the database.
        /// </summary>
        /// <param name="libManager">library manager.</param>
        private void WriteGlobalConfig(LibManager libManager)
        {
            this.LogMessage(TraceEventType.Information, "Write global config");

            try
            {
                // isNew tells every setter below to overwrite all fields instead of only null or
                // blank ones.
                var (gcsEnum, globalConfig, isNew) = this.GetOrCreateGlobalConfigObject(libManager);

                var defaultSkinFileName = (string)this.Parameters["DefaultSkinFileName"];
                // An existing skin name is kept unless it is null, empty or whitespace.
                if (isNew || globalConfig.IsDefaultSkinFileNameNull || string.IsNullOrWhiteSpace(globalConfig.DefaultSkinFileName))
                {
                    globalConfig.DefaultSkinFileName = defaultSkinFileName;
                    this.LogMessage(TraceEventType.Verbose, "Set DefaultSkinFileName = {0}", defaultSkinFileName);
                }

                this.SetGlobalHoldMusicParameter(globalConfig, isNew);
                this.SetGlobalISDNChargesParameter(globalConfig, isNew);
                this.SetGlobalCDRParameter(globalConfig, isNew);
                this.SetGlobalSIPParameter(globalConfig, isNew);
                // Note the argument order here: isNew comes first, unlike in the setters above.
                this.SetGlobalNumberRangeParameters(isNew, globalConfig);

                if (isNew || globalConfig.IsDefaultVoiceMailFileNull)
                {
                    globalConfig.DefaultVoiceMailFile = Properties.Resources.DefaultVoicemailFile;
                }

                if (isNew || globalConfig.IsMediaEncryptionTypeNull)
                {
                    globalConfig.MediaEncryptionType = ServerMediaEncryptionType.Optional;
                }

                // TenantDomain checks only for null or empty, so a whitespace value is kept,
                // unlike most string fields here.
                if (isNew || globalConfig.IsTenantDomainNull || string.IsNullOrEmpty(globalConfig.TenantDomain))
                {
                    globalConfig.TenantDomain = Setup.DetermineComputersDomain();
                }

                this.SetGlobalRecordingParameter(globalConfig, isNew);

                if (isNew || globalConfig.IsLoginDeviceTypeNull)
                {
                    globalConfig.LoginDeviceType = LoginDeviceType.Other;
                }

                if (isNew)
                {
                    this.LogMessage(TraceEventType.Verbose, "Add global config entry");
                    // Only a new entry is added to the collection; an existing one was fetched
                    // from it and is saved by Update alone.
                    gcsEnum.PrimaryCollection.Add(globalConfig);
                }

                gcsEnum.Update();

                gcsEnum.FreeForReuse();
            }
            catch (Exception ex)
            {
                // Any exception, including one from a setter, aborts the whole write, so none of
                // the values set above reach the database.
                this.LogException(TraceEventType.Error, ex, "Could not write global config. Failed with: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills NumberRangeStart and NumberRangeEnd from resource defaults when the entry is new
        /// or the value is null or blank. The two checks are independent, so a stored start with an
        /// empty end gets only the end replaced.
        /// </summary>
        private void SetGlobalNumberRangeParameters(bool configObjectIsNew, GlobalConfigEntry globalConfig)
        {
            var defaultStart = Properties.Resources.DefaultNumberRangeStart;
            if (configObjectIsNew || globalConfig.IsNumberRangeStartNull || string.IsNullOrWhiteSpace(globalConfig.NumberRangeStart))
            {
                globalConfig.NumberRangeStart = defaultStart;
                this.LogMessage(TraceEventType.Verbose, "Set NumberRangeStart = {0}", globalConfig.NumberRangeStart);
            }

            var defaultEnd = Properties.Resources.DefaultNumberRangeEnd;
            if (configObjectIsNew || globalConfig.IsNumberRangeEndNull || string.IsNullOrWhiteSpace(globalConfig.NumberRangeEnd))
            {
                globalConfig.NumberRangeEnd = defaultEnd;
                this.LogMessage(TraceEventType.Verbose, "Set NumberRangeEnd = {0}", globalConfig.NumberRangeEnd);
            }
        }

        /// <summary>
        /// Returns the enum, the entry to edit and whether that entry is new. GetCurrentObject
        /// throwing SConfigException is taken to mean no global config exists; a fresh entry is
        /// then created and isNew stays true. Other exceptions pass to the caller.
        /// </summary>
        private Tuple<GlobalConfigEnum, GlobalConfigEntry, bool> GetOrCreateGlobalConfigObject(LibManager libManager)
        {
            var gcsEnum = libManager.GetGlobalConfigEnum();
            GlobalConfigEntry globalConfig;
            bool isNew = true;
            try
            {
                this.LogMessage(TraceEventType.Verbose, "Try to read global config items");
                globalConfig = gcsEnum.GetCurrentObject();
                // Reached only after a successful read, so the catch path returns true.
                isNew = false;
            }
            catch (SConfigException ex)
            {
                this.LogException(TraceEventType.Information, ex, "Global config not found");
                globalConfig = new GlobalConfigEntry();
            }

            return Tuple.Create(gcsEnum, globalConfig, isNew);
        }

        /// <summary>
        /// Sets recording defaults. RecFolder is touched only when the component with this ID is
        /// installed locally, while the other recording fields are filled either way.
        /// </summary>
        private void SetGlobalRecordingParameter(GlobalConfigEntry globalConfig, bool configObjectIsNew)
        {
            MsiLocateComponentResult t3Client = NativeMethods.MsiLocateComponent("{4427A954-09F9-4F2A-B6EA-782411D1F384}");
            if (t3Client.State == NativeMethods.InstallState.Local)
            {
                this.SetRecordingFolder(globalConfig, configObjectIsNew, t3Client.Location);
            }

            if (configObjectIsNew || globalConfig.IsRecDirectionsNull)
            {
                globalConfig.RecDirections = SRecDirection.RecBothDirections;
                this.LogMessage(TraceEventType.Verbose, "Set RecDirections = {0}", globalConfig.RecDirections);
            }

            if (configObjectIsNew || globalConfig.IsRecAllNull)
            {
                globalConfig.RecAll = false;
                this.LogMessage(TraceEventType.Verbose, "Set RecAll = {0}", globalConfig.RecAll);
            }

            if (configObjectIsNew || globalConfig.IsRecEnabledNull)
            {
                globalConfig.RecEnabled = false;
                this.LogMessage(TraceEventType.Verbose, "Set RecEnabled = {0}", globalConfig.RecEnabled);
            }

            if (configObjectIsNew || globalConfig.IsDefaultConversationRecordingPathNull || string.IsNullOrWhiteSpace(globalConfig.DefaultConversationRecordingPath))
            {
                var manufacturerName = Properties.Resources.ManufacturerName;
                var defaultRec = Properties.Resources.DefaultRecordingFolder;
                // The resource template's "%1" is replaced with the manufacturer name; e.g. a
                // template "C:\%1\Rec" with the name "M" gives "C:\M\Rec".
                globalConfig.DefaultConversationRecordingPath = defaultRec.Replace("%1", manufacturerName);
                this.LogMessage(TraceEventType.Verbose, "Set DefaultConversationRecordingPath = {0}", globalConfig.DefaultConversationRecordingPath);
            }

            if (configObjectIsNew || globalConfig.IsRecCodecNull)
            {
                globalConfig.RecCodec = RecordingCodec.WAV_PCMU;
            }
        }

        /// <summary>
        /// Builds a folder next to the located component file: for a location
        /// "C:\App\bin\client.exe" the result is "C:\App\bin\[trunkname]", with "[trunkname]" kept
        /// as literal text.
        /// </summary>
        private void SetRecordingFolder(GlobalConfigEntry globalConfig, bool configObjectIsNew, string location)
        {
            // Complet path to recording folder
            string completPath = Path.Combine(Path.GetDirectoryName(location), "[trunkname]");

            // A new entry or a null or blank folder always gets the computed path.
            if (configObjectIsNew || globalConfig.IsRecFolderNull || string.IsNullOrWhiteSpace(globalConfig.RecFolder))
            {
                globalConfig.RecFolder = completPath;
            }
            else
            {
                // The existing folder is replaced when it is a relative path (no drive or network
                // root), or when it equals the old default. Otherwise the stored folder is kept.
                if (!Path.IsPathRooted(globalConfig.RecFolder) || this.IsDefaultMilaBexRecordingFolder(globalConfig.RecFolder))
                {
                    globalConfig.RecFolder = completPath;
                }
            }

            // Logged for every branch, including when the existing folder was kept.
            this.LogMessage(TraceEventType.Verbose, "Set RecFolder = {0}", globalConfig.RecFolder);
        }

        /// <summary>
        /// Makes two paths comparable. GetFullPath resolves "." and ".." segments and, on Windows,
        /// turns "/" into "\"; then trailing separators are trimmed and the text is upper-cased,
        /// e.g. "c:/data/rec/" becomes "C:\DATA\REC". Relative input is resolved against the
        /// current directory, and invalid path text throws.
        /// </summary>
        private static string NormalisePath(string strPath)
        {
            return Path.GetFullPath(strPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToUpperInvariant();
        }

        /// <summary>
        /// Checks if a given recording folder is the 'milabex' default folder
        /// </summary>
        /// <remarks>Here we don't want to distinguish beetween backslashes (\) and altbackslashes (/)</remarks>
        /// <param name="recFolder">folder to check for</param>
        /// <returns>a value indicating whether the given RecFolder is the "milabex" default</returns>
        private bool IsDefaultMilaBexRecordingFolder(string recFolder)
        {
            // The old default sits under the common application data folder, e.g.
            // "C:\ProgramData\MilaBex\Recording\[trunkname]" on a typical system.
            var milabexDefaultFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"MilaBex\Recording\[trunkname]");
            // Both sides are normalised first, so "c:/programdata/milabex/recording/[trunkname]/"
            // matches too; the strings are already upper-cased before the ignore-case comparison.
            var result =
                string.Compare(
                    NormalisePath(recFolder),
                    NormalisePath(milabexDefaultFolder),
                    StringComparison.CurrentCultureIgnoreCase) == 0;
            this.LogMessage(TraceEventType.Information, "Path: {0}, result: {1}", recFolder, result);

            return result;
        }

        /// <summary>
        /// Fills call-charge defaults: currency and unit value come from the parameters, and LCR
        /// depends on the installed features.
        /// </summary>
        private void SetGlobalISDNChargesParameter(GlobalConfigEntry globalConfig, bool configObjectIsNew)
        {
            if (configObjectIsNew || globalConfig.IsChargingUnitCurrencyNull || string.IsNullOrWhiteSpace(globalConfig.ChargingUnitCurrency))
            {
                globalConfig.ChargingUnitCurrency = (string)this.Parameters["DefaultChargingUnitCurrency"];
                this.LogMessage(TraceEventType.Verbose, "Set DefaultChargingUnitCurrency = {0}", globalConfig.ChargingUnitCurrency);
            }

            if (configObjectIsNew || globalConfig.IsChargingUnitValueNull)
            {
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo
                {
                    NumberDecimalSeparator = ".", NumberGroupSeparator = ",",
                };
                // The double is narrowed to float, which can round the value slightly.
                globalConfig.ChargingUnitValue = (float)Convert.ToDouble((string)this.Parameters["DefaultChargingUnitValue"], numberFormatInfo);
                this.LogMessage(TraceEventType.Verbose, "Set ChargingUnitValue = {0}", globalConfig.ChargingUnitValue);
            }

            if (configObjectIsNew || globalConfig.IsLCREnabledNull)
            {
                // LCR is enabled only when the LeastCostRouting feature is installed and
                // LocationCountryCode is exactly "49"; a value such as "049" does not match.
                globalConfig.LCREnabled = UtilityMethods.IsFeatureInstalled("LeastCostRouting") && string.Compare((string)this.Parameters["LocationCountryCode"], "49", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// Sets the hold music file and volume, then reduces the stored file to a bare name.
        /// </summary>
        private void SetGlobalHoldMusicParameter(GlobalConfigEntry globalConfig, bool configObjectIsNew)
        {
            var holdmusicFile = (string)this.Parameters["DefaultHoldmusicFile"];
            if (configObjectIsNew || globalConfig.IsHoldMusicFileNull || string.IsNullOrWhiteSpace(globalConfig.HoldMusicFile))
            {
                globalConfig.HoldMusicFile = holdmusicFile;
                this.LogMessage(TraceEventType.Verbose, "Set DefaultHoldmusicFile = {0}", holdmusicFile);
            }

            if (configObjectIsNew || globalConfig.IsHoldmusicVolumeNull)
            {
                // Volume 100 is written only for a new entry or a null volume.
                globalConfig.HoldmusicVolume = 100;
                this.LogMessage(TraceEventType.Verbose, "Set HoldmusicVolume = 100");
            }

            // Unlike the checks above, this also runs for existing entries whenever the name
            // contains a backslash, so a stored path is cut down on every run, e.g.
            // "C:\Music\hold.wav" becomes "hold.wav". For a new entry without a backslash,
            // LastIndexOf gives -1 and Substring(0) keeps the whole name. Only backslashes are
            // looked for.
            if (configObjectIsNew || globalConfig.HoldMusicFile.LastIndexOf('\\') >= 0)
            {
                string holdMusicFileName = globalConfig.HoldMusicFile.Substring(globalConfig.HoldMusicFile.LastIndexOf('\\') + 1);
                this.LogMessage(TraceEventType.Information, "Hold music path changed to: '{0}'", holdMusicFileName);
                globalConfig.HoldMusicFile = holdMusicFileName;
            }
        }

        /// <summary>
        /// Sets CDR defaults; the stored CDRFileFolder holds a full file path, not just a folder.
        /// </summary>
        private void SetGlobalCDRParameter(GlobalConfigEntry globalConfig, bool newEntry)
        {
            if (newEntry || globalConfig.IsCDRFileFolderNull || string.IsNullOrWhiteSpace(globalConfig.CDRFileFolder))
            {
                var cdrPathBuilder = new StringBuilder();
                // Starts with the common application data folder and the manufacturer name, e.g.
                // "C:\ProgramData\M".
                cdrPathBuilder.AppendFormat(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Resources.ManufacturerName);
                // From fis update user does not have the rights to create folders on the containerimages
                if (this.IsContainerInstallation)
                {
                    // In a container the file goes into a CDRs subfolder, which is created here if
                    // needed; outside a container no folder is created.
                    cdrPathBuilder.Append("\\CDRs");
                    if (!Directory.Exists(cdrPathBuilder.ToString()))
                    {
                        Directory.CreateDirectory(cdrPathBuilder.ToString());
                        this.LogMessage(TraceEventType.Information, "Running inside container -> special CDR directory created: {0}", cdrPathBuilder.ToString());
                    }
                }

                // Appends the resource file name, after "C:\ProgramData\M\CDRs\" in a container or
                // after "C:\ProgramData\M\" otherwise.
                cdrPathBuilder.AppendFormat("\\{0}", Properties.Resources.DefaultCDRFileName);
                globalConfig.CDRFileFolder = cdrPathBuilder.ToString();
                this.LogMessage(TraceEventType.Information, "CDR file path: {0}", globalConfig.CDRFileFolder);
            }

            if (newEntry || globalConfig.IsLogCDRModeNull)
            {
                globalConfig.LogCDRMode = SLogCDRMode.SPRecordOff;
            }

            if (newEntry || globalConfig.IsHiddenCDRNumberDigitsNull)
            {
                globalConfig.HiddenCDRNumberDigits = 0;
            }

            // Runs for existing entries too: in power cloud mode any mode other than
            // SPRecordPowerCloud is reset to SPRecordOff on every run.
            if (this.IsPowerCloudMode && globalConfig.LogCDRMode != SLogCDRMode.SPRecordPowerCloud)
            {
                globalConfig.LogCDRMode = SLogCDRMode.SPRecordOff;
            }
        }

        /// <summary>
        /// Sets SIP defaults; the realm, auth mode, STUN server and STUN port are each filled only
        /// when the entry is new or the field is null.
        /// </summary>
        private void SetGlobalSIPParameter(GlobalConfigEntry globalConfig, bool newEntry)
        {
            if (newEntry || globalConfig.IsDefaultSIPRealmNull)
            {
                // The machine name is the fallback realm when the computer's domain cannot be
                // read.
                string realm = Environment.MachineName;
                try
                {
                    // On a domain-joined computer the realm becomes the domain's name instead.
                    realm = Domain.GetComputerDomain().Name;
                }
                catch (ActiveDirectoryObjectNotFoundException ex)
                {
                    this.LogException(TraceEventType.Information, ex, "Computer domain not found");
                }
                catch (DirectoryServicesCOMException ex)
                {
                    this.LogException(TraceEventType.Information, ex, "Computer domain not found");
                }
                catch (AuthenticationException ex)
                {
                    // Only these three exception types are tolerated. Any other one leaves the
                    // method and aborts WriteGlobalConfig through its catch.
                    this.LogException(TraceEventType.Information, ex, "Computer domain not found");
                }

                globalConfig.DefaultSIPRealm = realm;
                this.LogMessage(TraceEventType.Information, "Set SIP realm to: '{0}'", globalConfig.DefaultSIPRealm);
            }

            if (newEntry || globalConfig.IsSIPAuthModeNull)
            {
                globalConfig.SIPAuthMode = SIPAuthMode.ExtensionNumber;
            }

            if (newEntry || globalConfig.IsStunServerNull)
            {
                // An empty STUN server name is stored rather than leaving the field null.
                globalConfig.StunServer = string.Empty;
            }

            if (newEntry || globalConfig.IsStunServerPortNull)
            {
                globalConfig.StunServerPort = 3478;
            }
        }

        /// <summary>
        /// create default rights profiles for cos
        /// </summary>
        /// <param name="libManager">cds library manager</param>
        private void WriteDefaultRightsProfiles(LibManager libManager)
        {
            // Six profiles, each with a localized name and description, the key under which its ID
            // is stored, and its rule list. Rules are kept in the order written, and every list
            // ends with an empty CalledParty entry. Codes such as "+[cc][ac]" are stored as
            // written.
            AccessProfileDefinition[] defaultAccessDefinitions =
            {
                // NoCalls
                new AccessProfileDefinition
                {
                    Name = SResourceManager.Localize(SStringResources.RightsProfile_NoCalls),
                    Description = SResourceManager.Localize(SStringResources.RightsProfile_Description_NoCalls),
                    GlobalConfigName = "NoCallsId",
                    Access =
                        {
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry {CalledParty = string.Empty, Deny = true},
                        },
                },

                // InternalCalls
                new AccessProfileDefinition
                {
                    Name = SResourceManager.Localize(SStringResources.RightsProfile_InternalCalls),
                    Description = SResourceManager.Localize(SStringResources.RightsProfile_Description_InternalCalls),
                    GlobalConfigName = "InternalCallsId",

                    // External calls: leading + denied
                    Access =
                        {
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry {CalledParty = "+", Deny = true},

                            // All other calls allowed
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = string.Empty, Deny = false },
                        },
                },

                // LocalCalls
                new AccessProfileDefinition
                {
                    Name = SResourceManager.Localize(SStringResources.RightsProfile_LocalCalls),
                    Description = SResourceManager.Localize(SStringResources.RightsProfile_Description_LocalCalls),
                    GlobalConfigName = "LocalCallsId",

                    // External calls: leading + denied, country code, area code and subscriber number permitted
                    Access =
                        {
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = "+", Deny = true },
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = "+[cc][ac]", Deny = false },

                            // All other calls allowed
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = string.Empty, Deny = false },
                        },
                },

                // NationalCalls
                new AccessProfileDefinition
                {
                    Name = SResourceManager.Localize(SStringResources.RightsProfile_NationalCalls),
                    Description = SResourceManager.Localize(SStringResources.RightsProfile_Description_NationalCalls),
                    GlobalConfigName = "NationalCallsId",

                    // External calls: leading + denied, own country code permitted
                    Access =
                        {
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = "+", Deny = true },
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = "+[cc]", Deny = false },

                            // All other calls allowed
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = string.Empty, Deny = false },
                        },
                },

                // EuropeCalls
                new AccessProfileDefinition
                {
                    Name = SResourceManager.Localize(SStringResources.RightsProfile_EuropeCalls),
                    Description = SResourceManager.Localize(SStringResources.RightsProfile_Description_EuropeCalls),
                    GlobalConfigName = "EuropeCallsId",

                    // External calls: leading + denied, +3 and +4 permitted
                    Access =
                        {
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = "+", Deny = true },
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = "+3", Deny = false },
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = "+4", Deny = false },

                            // All other calls allowed
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = string.Empty, Deny = false },
                        },
                },

                // AllCalls
                new AccessProfileDefinition
                {
                    Name = SResourceManager.Localize(SStringResources.RightsProfile_AllCalls),
                    Description = SResourceManager.Localize(SStringResources.RightsProfile_Description_AllCalls),
                    GlobalConfigName = "AllCallsId",
                    Access =
                        {
                            new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry { CalledParty = string.Empty, Deny = false },
                        },
                },
            };

            try
            {
                // These items hold the section/key table used both to look up stored profile IDs
                // and to set the default profile.
                var globalConfig = libManager.GetGlobalConfigItems();

                this.LogMessage(TraceEventType.Verbose, "Read all access profiles");
                var accessProfilesEnum = libManager.GetAccessProfileEnum();
                // Loads every access profile with an empty ordering list, so
                // FindAccessProfileByName can scan them.
                accessProfilesEnum.ExecuteAllFilter(new OrderByList());

                this.AddDefaultAccessProfiles(globalConfig, accessProfilesEnum, defaultAccessDefinitions);

                // Set the default call access profile if it is not already set
                if (globalConfig.DefaultCallAccessProfileID == 0)
                {
                    // Uses the stored AllCallsId. If that key was never written, the default 0 is
                    // returned and the default profile ID stays 0.
                    var id = globalConfig.ReadGlobalConfigIntItem(SetupGlobalConfigSectionName, "AccessProfile", "AllCallsId", 0);
                    this.LogMessage(TraceEventType.Information, "Set the default call access profile (ID={0})", id);
                    globalConfig.DefaultCallAccessProfileID = id;
                }
            }
            catch (SBaseException sEx)
            {
                this.LogException(TraceEventType.Error, sEx, "Rights profiles configuration failed");
            }
        }

        /// <summary>
        /// For each definition, stops at the first step that yields an ID: a stored ID, a profile
        /// found by name, or a newly created one. A stored ID of 0 or more is used as is, without
        /// looking up the profile. An SBaseException affects only the current definition, and the
        /// loop goes on with the next.
        /// </summary>
        private void AddDefaultAccessProfiles(GlobalConfigItems globalConfig, SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileEnum accessProfilesEnum, IEnumerable<AccessProfileDefinition> accessProfileDefinition)
        {
            foreach (var profile in accessProfileDefinition)
            {
                try
                {
                    // 1) Try to find the ID in the setup global config table
                    var id = globalConfig.ReadGlobalConfigIntItem(SetupGlobalConfigSectionName, "AccessProfile", profile.GlobalConfigName, -1);
                    if (id >= 0)
                    {
                        continue;
                    }

                    // 2) Search the name in all access profiles
                    id = this.FindAccessProfileByName(accessProfilesEnum, profile);
                    // A profile that already exists under the same localized name is reused, and
                    // its ID is stored like that of a new one.
                    if (id >= 0)
                    {
                        globalConfig.WriteGlobalConfigItem(SetupGlobalConfigSectionName, "AccessProfile", profile.GlobalConfigName, id);
                        continue;
                    }

                    // 3) Create a new access profile, if name does not exist
                    this.LogMessage(TraceEventType.Information, "Create new access profile {0} with name='{1}'", profile.GlobalConfigName, profile.Name);
                    // The rule entries from the definition are added to the new profile's
                    // collection.
                    var newAccessProfile = new SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileEntry { Name = profile.Name, Description = profile.Description };
                    foreach (SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileItemEntry accessEntry in profile.Access)
                    {
                        newAccessProfile.AccessProfileItemEntryCollection.Add(accessEntry);
                    }

                    accessProfilesEnum.PrimaryCollection.Add(newAccessProfile);
                    // ProfileID is read only after Update has written the profile.
                    accessProfilesEnum.Update();
                    id = newAccessProfile.ProfileID;
                    this.LogMessage(TraceEventType.Information, "Profile {0} created (ID={1})", profile.GlobalConfigName, id);

                    // 4) Store the ID in the global configuration
                    this.LogMessage(TraceEventType.Verbose, "Store profile ID {0} in the global config table", id);
                    globalConfig.WriteGlobalConfigItem(SetupGlobalConfigSectionName, "AccessProfile", profile.GlobalConfigName, id);
                }
                catch (SBaseException)
                {
                    // The message names the profile, but the catch covers any SBaseException from
                    // reading, creating or storing it.
                    this.LogMessage(TraceEventType.Information, "Calling rights profile not found: '{0}'", profile.Name);
                }
            }
        }

        /// <summary>
        /// Scans all loaded profiles by localized name, ignoring case, and returns the first
        /// match's ProfileID or -1. Reset is needed because the same enumerator is reused for each
        /// definition and may already be at its end. The result is dynamic and is converted to the
        /// caller's variable at runtime.
        /// </summary>
        private dynamic FindAccessProfileByName(SWConfigDataClientLib.Proxies.AccessProfiles.AccessProfileEnum accessProfilesEnum, AccessProfileDefinition profile)
        {
            object id = -1;
            accessProfilesEnum.Reset();
            while (accessProfilesEnum.MoveNext())
            {
                if (string.Compare(accessProfilesEnum.GetCurrentObject().Name, profile.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.LogMessage(TraceEventType.Information, "Profile {0} already exists, but ID is not stored in the setup global config table", profile.GlobalConfigName);
                    id = accessProfilesEnum.GetCurrentObject().ProfileID;
                    break;
                }
            }

            return id;
        }

        /// <summary>
        /// create default globalConfig items
        /// </summary>
        /// <param name="libManager">cds library manager</param>
        private void SetGlobalConfigItemsPortalUri(LibManager libManager)
        {
            // Writes the portal URI items; in power cloud mode it only flags BaseUrl for update
            // and returns without touching UCPortalUri.
            this.LogMessage(TraceEventType.Information, "Start");

            // Called outside the try, so an error here is caught only in DoWork.
            GlobalConfigItems globalConfig = libManager.GetGlobalConfigItems();
            try
            {
                if (this.IsPowerCloudMode)
                {
                    // CDSService will set portalUrl to db when BaseUrl is empty
                    globalConfig.WriteGlobalConfigItem("CDS", "SCCPortal", "BaseUrlNeedsUpdate", 1);
                    this.LogMessage(TraceEventType.Information, "BaseUrl marked for update");
                    return;
                }

                if (!this.IsParameterPresent("UCPortalUri", true))
                {
                    return;
                }

                var ucPortalUriParam = (string)this.Parameters["UCPortalUri"];
                // A UCPortalUri that is present but empty writes nothing.
                if (string.IsNullOrEmpty(ucPortalUriParam))
                {
                    return;
                }

                this.LogMessage(TraceEventType.Information, "Set PortalUri :'" + ucPortalUriParam + "'");
                // The same URI is stored twice, under CDS/GlobalConfig/UCPortalUri and
                // CDS/SCCPortal/BaseUrl.
                globalConfig.WriteGlobalConfigItem("CDS", "GlobalConfig", "UCPortalUri", ucPortalUriParam);
                globalConfig.WriteGlobalConfigItem("CDS", "SCCPortal", "BaseUrl", ucPortalUriParam);
            }
            catch (SBaseException sEx)
            {
                this.LogException(TraceEventType.Error, sEx, "Cannot Set Portal Url: " + sEx.Message);
            }
        }

        /// <summary>
        /// Selects the correct Exchange COM component and modifies the appropriate registry key.
        /// </summary>
        private void SetExchangeAccessComComponent()
        {
            // Picks the ProgID of the calendar access COM component by checking whether the MSI
            // component with this ID is installed locally, then stores it in the IpPbxSrv options
            // registry key.
            string exchangeCalendarAccessComponent;

            MsiLocateComponentResult exchangeServer2003Msi = NativeMethods.MsiLocateComponent("{C7F75605-B887-42C4-B5FE-30CBFCA9F9A1}");
            // Any state other than local, such as absent, selects EWSAccess.ExchangeServerAccess.
            if (exchangeServer2003Msi.State == NativeMethods.InstallState.Local)
            {
                exchangeCalendarAccessComponent = "ExchangeServerAccess.ESAComponent";
                this.LogMessage(TraceEventType.Information, "Use access for Exchange Server 2003 (and older versions)");
            }
            else
            {
                exchangeCalendarAccessComponent = "EWSAccess.ExchangeServerAccess";
                this.LogMessage(TraceEventType.Information, "Use access for Exchange Server 2007 (and newer versions)");
            }

            var key = UtilityMethods.OpenOEMServiceOptionsKey("IpPbxSrv");
            // When the key cannot be opened, nothing is written and nothing is logged.
            if (key != null)
            {
                this.LogMessage(TraceEventType.Verbose, "Set CalendarAccessComponentProgID to: {0}", exchangeCalendarAccessComponent);
                key.SetValue("CalendarAccessComponentProgID", exchangeCalendarAccessComponent, Microsoft.Win32.RegistryValueKind.String);
                key.Close();
            }
        }

        /// <summary>
        /// Updates DcfFirmwareInfos from FIS
        /// </summary>
        private void UpdateDcfFirmwareInfosFromFis()
        {
            // Runs only in power cloud mode.
            if (!this.IsPowerCloudMode)
            {
                this.LogMessage(TraceEventType.Information, "UpdateDcfFirmwareInfosFromFis skipped");
                return;
            }

            try
            {
                // A separate LibManager is built here, so this step does not rely on the one from
                // DoWork.
                var libManager = UtilityMethods.GetDefaultLibManager((string)this.Parameters["IpPbxServerName"], string.Empty, string.Empty);

                // default timeout of dacfx client is to small, for hardware shake 25 seconds, user info 5 seconds.
                // Timeout should at least be 50 seconds. Use a 55 second timeout
                DcfFacade dcfFacade = libManager.GetDcfFacade();
                // The timeout is given in milliseconds, here 55000.
                dcfFacade.Timeout = (int)TimeSpan.FromSeconds(55).TotalMilliseconds;

                var result = dcfFacade.UpdateDcfFirmwareInfosFromFis();
                this.LogMessage(TraceEventType.Information, $"UpdateDcfFirmwareInfosFromFis: {result}");

                if (!result)
                {
                    // This throw is caught by the catch below, which replaces it with a new
                    // exception carrying the same text.
                    throw new IpPbxConfigTaskException("Cannot update dcf firmware information from FIS. Check CDS traces for details");
                }
            }
            catch (Exception ex)
            {
                var text = "Cannot update dcf firmware information from FIS. Check CDS traces for details.";
                this.LogException(TraceEventType.Error, ex, text);
                // Every failure, from a false result to a connection error, reaches the caller as
                // an IpPbxConfigTaskException; the original exception appears only in the log.
                throw new IpPbxConfigTaskException(text);
            }
        }
    }
}
