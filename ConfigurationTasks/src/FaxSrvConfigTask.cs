/*
 * Sets up the fax server in the configuration data store when the IpPbxFaxSrv service is
 * installed. DoWork first makes sure IpPbxSrv is running. It then creates or updates the fax user
 * with internal name "FAX", fills the fax server settings, adds fax channels only when none exist,
 * and finally writes 7 to the global item Setup/Update/FaxConfig. These steps share one LibManager
 * that CDSLibManager connects on first use. The SetWhenNull extension lets ApplyDefaultSettings
 * assign a settings property by name only while its paired Is<Name>Null member is true.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using System.ServiceProcess;
using ConfigurationTasks.Properties;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.FaxAdmin;
using SWConfigDataClientLib.Proxies.FaxServerConfig;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataSharedLib.Exceptions;
using System.Linq;

namespace ConfigurationTasks
{
    [ConfigurationTask]
    public class FaxSrvConfigTask : IpPbxBaseConfigurationTask
    {
        const string UserFaxInternalName = "FAX";
        /// <summary>
        /// Connection shared by every step of DoWork; only CDSLibManager assigns it.
        /// </summary>
        LibManager libManager;
        /// <summary>
        /// Connects on first access using the IpPbxServerName parameter. A failure is logged and
        /// rethrown with the field still null, so the next access tries again and the calling step
        /// aborts DoWork.
        /// </summary>
        internal LibManager CDSLibManager
        {
            get
            {
                if (libManager == null)
                {
                    try
                    {
                        libManager = UtilityMethods.GetDefaultLibManager((string)Parameters["IpPbxServerName"], "", "");
                    }
                    catch (SBaseException sbe)
                    {
                        LogException(TraceEventType.Error, sbe, "Connection to ConfigDataStore failed");
                        throw;
                    }
                }
                return libManager;
            }
        }

        public override bool ValidateParameter()
        {
            LogMessage(TraceEventType.Information, "start...");
            // Without the fax service neither parameter is needed, matching DoWork's early return;
            // the result log is skipped in that case.
            if (!IpPbxServices.IsInstalled("IpPbxFaxSrv"))
            {
                return true;
            }
            var success = true;

            // The &= operator runs both checks even after one fails; both values are later copied
            // into each new fax channel.
            success &= IsParameterPresent("FaxDefaultNumber");
            success &= IsParameterPresent("FaxStationID");

            LogMessage(TraceEventType.Information, "done, result={0}", success);
            return success;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "start...");

            if (!IpPbxServices.IsInstalled("IpPbxFaxSrv"))
            {
                LogMessage(TraceEventType.Information, "{0} not installed, nothing to do.", "IpPbxFaxSrv");
                return;
            }

            // Status is checked again after StartAndWait, and any state other than Running stops
            // the task with IpPbxConfigTaskException before the data store is used.
            using (var ipPbxSrvController =  new ServiceController("IpPbxSrv")) 
            {
                ipPbxSrvController.StartAndWait("Setup");
                if (ipPbxSrvController.Status != ServiceControllerStatus.Running)
                {
                    throw new IpPbxConfigTaskException("IpPbxSrv service not running even after trying to start it. Cannot continue");
                }
            }
            // The three steps run in this order; an exception from one skips the rest and the
            // FaxConfig write.
            CreateUpdateFaxUser();
            CreateUpdateFaxServerSettings();
            CreateUpdateFaxChannels();

            var globalConfigItems = CDSLibManager.GetGlobalConfigItems();
            // Reached only when all three steps return; the value 7 is passed as a long.
            globalConfigItems.WriteGlobalConfigItem("Setup", "Update", "FaxConfig", 7L);

            LogMessage(TraceEventType.Information, "finished");
        }

        private void CreateUpdateFaxChannels() 
        {
            // CDSLibManager throws when the connection fails, so no step here runs without one.
            var _faxadminfacade = CDSLibManager.GetFaxAdminFacade();
            // Even a single existing channel leaves the channels untouched, so reruns neither add
            // nor edit channels.
            var channels = _faxadminfacade.EnumFaxChannels();
            if (channels.Count > 0)
            {
                LogMessage(TraceEventType.Information, "Found {0} existing fax channels. Do nothing", channels.Count);
                return;
            }
             // Hosted setups keep 2. Otherwise the second out value of GetTotalLicenses replaces
             // it, and the other two outputs are ignored. A count of 0 creates no channels.
             uint channelsPurchased = 2;
             if (!UtilityMethods.IsHostedSetup())
             {
                uint numVoiceChannels;
                int numLicenseUsers;
                _faxadminfacade.GetTotalLicenses(out numVoiceChannels, out channelsPurchased, out numLicenseUsers);
             }

            LogMessage(TraceEventType.Information, "Create {0} fax channels", channelsPurchased);
            // The int counter is compared with the uint count as long, so it cannot wrap. Example:
            // 3 channels get names formatted from Resources.FaxChannelName with 1, 2 and 3 under
            // the invariant culture.
            for (int i = 0; i < channelsPurchased; i++)
            {
                var faxchannelentry = new FaxChannelEntry();
                faxchannelentry.Name = string.Format(CultureInfo.InvariantCulture, Resources.FaxChannelName, i + 1);
                faxchannelentry.Description = Resources.FaxChannelDescription;
                faxchannelentry.Status = EFaxChannelStatus.EFaxChannelReadyToReceive;
                faxchannelentry.StatusString = string.Empty;
                faxchannelentry.SendMode = true;
                faxchannelentry.ReceiveMode = true;
                // Every channel sends and receives, reserves no numbers, and takes its station ID
                // and default numbers straight from the task parameters.
                faxchannelentry.StationID = (string)Parameters["FaxStationID"];
                faxchannelentry.ReservationMode = EFaxChannelReservationMode.EFaxCRMReserveNoChannels;
                faxchannelentry.ReservedNumbers = string.Empty;
                faxchannelentry.DefaultNumbers = (string)Parameters["FaxDefaultNumber"];
                _faxadminfacade.AddFaxChannel(faxchannelentry);
            }
        }

        private void CreateUpdateFaxServerSettings() 
        {
            FaxServerConfigEntry faxConfig = null;
            FaxAdminFacade _faxadminfacade = CDSLibManager.GetFaxAdminFacade();
            try
            {
                // Any SBaseException here is taken as "no settings yet" and logged at Information
                // level; a null result leads the same way to a new entry.
                faxConfig = _faxadminfacade.GetFaxServerSettings();
            }
            catch (SBaseException sbe)
            {
                LogException(TraceEventType.Information, sbe, "No fax server settings found, create new one.");
            }
            if (faxConfig == null)
            {
                faxConfig = new FaxServerConfigEntry();
            }
            // An SArgumentException from filling or writing is only logged, so DoWork continues to
            // the channels. Any other SBaseException is logged and rethrown.
            try
            {
                ApplyDefaultSettings(faxConfig);
                _faxadminfacade.SetFaxServerSettings(faxConfig);
            }
            catch (SArgumentException sae)
            {
                LogMessage(TraceEventType.Error, "Cannot write fax server settings: '" + sae.Message + "'");
            }
            catch (SBaseException sbe)
            {
                LogException(TraceEventType.Error, sbe, "could not write fax server settings.");
                throw;
            }
        }

        /// <summary>
        /// Set default fax server values 
        /// </summary>
        private void ApplyDefaultSettings(FaxServerConfigEntry faxConfig)
        {
            // H323Alias is overwritten on every run with the default fax user name. Every other
            // field is filled only while it is null, so stored values survive. Each value's type
            // must match its property, as SetWhenNull requires.
            LogMessage(TraceEventType.Information, "Set default fax server config");
            faxConfig.H323Alias = Resources.DefaultFaxUserName;
            faxConfig.SetWhenNull("QueueScanInterval", 10);
            faxConfig.SetWhenNull("Bps", 0);
            faxConfig.SetWhenNull("FaxHeader", string.Empty);
            faxConfig.SetWhenNull("DBLevel", 0);
            faxConfig.SetWhenNull("TxConfAllowAttachEntireFax", true);
            faxConfig.SetWhenNull("TxConfAllowKeepInErrorFaxesFolder", true);
            faxConfig.SetWhenNull("TxConfAllowKeepInSentFaxesFolder", true);
            faxConfig.SetWhenNull("TxConfAllToEmailEnabled", false);
            faxConfig.SetWhenNull("TxConfAllToEmailMode", EFaxServerConfigConfirmationMode.EFaxSCCFirstPageLow);
            faxConfig.SetWhenNull("TxConfAllToEmailAddress", string.Empty);
            faxConfig.SetWhenNull("TxConfAllToEmailAttachmentFormat", EFaxServerConfigConfirmationToEmailAttachmentFormat.EFaxSCCTEAFPDF);
            faxConfig.SetWhenNull("TxConfAllToPrinterEnabled", false);
            faxConfig.SetWhenNull("TxConfAllToPrinterMode", EFaxServerConfigConfirmationMode.EFaxSCCFirstPageLow);
            faxConfig.SetWhenNull("TxConfAllToPrinterName", string.Empty);
            faxConfig.SetWhenNull("TxConfAllToPrinterGateway", string.Empty);
            faxConfig.SetWhenNull("JournalIncomingEnabled", false);
            faxConfig.SetWhenNull("JournalOutgoingEnabled", false);
            faxConfig.SetWhenNull("JournalScheduleType", 0);
            faxConfig.SetWhenNull("JournalScheduleData", string.Empty);
            faxConfig.SetWhenNull("JournalPrinterName", string.Empty);
            faxConfig.SetWhenNull("JournalPrinterGateway", string.Empty);
            faxConfig.SetWhenNull("CoverFontFace", "Arial");
            faxConfig.SetWhenNull("CoverFontSize", 140);
            faxConfig.SetWhenNull("CoverFontItalic", false);
            faxConfig.SetWhenNull("CoverFontUnderline", false);
            faxConfig.SetWhenNull("CoverFontWeight", 400);
            faxConfig.SetWhenNull("CoverMarginTop", 100);
            faxConfig.SetWhenNull("CoverMarginBottom", 100);
            faxConfig.SetWhenNull("CoverMarginLeft", 100);
            faxConfig.SetWhenNull("CoverMarginRight", 100);
            faxConfig.SetWhenNull("CoverPageFile", "Cover.txt");
            faxConfig.SetWhenNull("CoverGraphicHeader", "Header.pcx");
            faxConfig.SetWhenNull("CoverGraphicFooter", string.Empty);
            faxConfig.SetWhenNull("ActivityLogType", EActivityLogType.EActLogTypeNone);
            faxConfig.SetWhenNull("ActivityLogPath", string.Empty);
            faxConfig.SetWhenNull("ActivityLogFileName", string.Empty);
            faxConfig.SetWhenNull("ActivityLogSize", 0);
            faxConfig.SetWhenNull("ActivityLogDBString", string.Empty);
            faxConfig.SetWhenNull("DefaultTextFontFace", "Arial");
            faxConfig.SetWhenNull("DefaultTextFontSize", 140);
            faxConfig.SetWhenNull("DefaultTextFontItalic", false);
            faxConfig.SetWhenNull("DefaultTextFontUnderline", false);
            faxConfig.SetWhenNull("DefaultTextFontWeight", 400);
            faxConfig.SetWhenNull("DefaultTextMarginTop", 100);
            faxConfig.SetWhenNull("DefaultTextMarginBottom", 100);
            faxConfig.SetWhenNull("DefaultTextMarginLeft", 100);
            faxConfig.SetWhenNull("DefaultTextMarginRight", 100);
        }

        private void CreateUpdateFaxUser()
        {
            var userEnum = CDSLibManager.GetUserEnum();
            GlobalConfigItems globalConfigItems = CDSLibManager.GetGlobalConfigItems();
            LogMessage(TraceEventType.Verbose, "Search for FAX user");
            userEnum.ExecuteInternalNameFilter(UserFaxInternalName, new SWConfigDataClientLib.Data.OrderByList() );
            // MoveFirst's result tells whether the "FAX" filter matched anything; the first match
            // is reused and any further matches are ignored.
            var userFound = userEnum.MoveFirst();
            UserEntry ipPbxFaxUser;
            if (!userFound)
                ipPbxFaxUser = new UserEntry();
            else
                ipPbxFaxUser = userEnum.GetCurrentObject();

            // Forced on every run: the name is reset to the resource default and FeatureProfileID
            // is overwritten. The forwarding fields and the H.323 alias are set to null, and all
            // device entries are removed.
            ipPbxFaxUser.CodecG711 = true;
            ipPbxFaxUser.CodecG729 = false;
            ipPbxFaxUser.CodecT38 = true;
            ipPbxFaxUser.ConferenceUser = false;
            ipPbxFaxUser.FaxType = FaxType.SoftFax;
            ipPbxFaxUser.Locked = false;
            ipPbxFaxUser.LoginDeviceType = LoginDeviceType.SoftPhone;
            ipPbxFaxUser.Name = Resources.DefaultFaxUserName;
            ipPbxFaxUser.ProfileID = globalConfigItems.ReadGlobalConfigIntItem("Setup", "AccessProfile", "AllCallsId");
            ipPbxFaxUser.ShortName = UserFaxInternalName;
            ipPbxFaxUser.SIPLoginAllowed = false;
            ipPbxFaxUser.WindowsLoginAllowed = true;
            ipPbxFaxUser.IpPbxLoginAllowed = false;
            ipPbxFaxUser.H323LoginAllowed = false;
            ipPbxFaxUser.SetH323AliasNull();
            ipPbxFaxUser.AdminProfileID = globalConfigItems.DefaultAdminProfileID;
            ipPbxFaxUser.FeatureProfileID = globalConfigItems.DefaultEmptyFeatureProfileID;
            ipPbxFaxUser.SetDefaultFwdNull();
            ipPbxFaxUser.SetFwdOnBusyNull();
            ipPbxFaxUser.SetFwdOnNoAnswerNull();
            ipPbxFaxUser.SetFwdOnNoAnswerTimeoutNull();
            ipPbxFaxUser.SetFwdSecCallNull();
            ipPbxFaxUser.UserDeviceEntryCollection.Clear();

            // Only Comment and LocationID keep an existing user's value.
            if (ipPbxFaxUser.IsCommentNull)
                ipPbxFaxUser.Comment = Resources.UserFaxSrvDescription;
            if (ipPbxFaxUser.IsLocationIDNull)
                ipPbxFaxUser.LocationID = globalConfigItems.DefautLocationID;

            using (var newUserNTAccount = new UserNTAccountEntry())
            {
                // NTAccount is assigned after SetDefaultValues, so the SID string of the account
                // GetAccount reports for IpPbxFaxSrv is the final value whatever the defaults set.
                newUserNTAccount.SetDefaultValues();
                using (var sc = new ServiceController("IpPbxFaxSrv")) 
                    newUserNTAccount.NTAccount = sc.GetAccount().Translate(typeof(SecurityIdentifier)).ToString();
                // RemoveAll before Add makes this entry the user's only NT account binding.
                ipPbxFaxUser.UserNTAccountEntryCollection.RemoveAll();
                ipPbxFaxUser.UserNTAccountEntryCollection.Add(newUserNTAccount);
            }

            // Only a new user is added to PrimaryCollection; Update then writes the new or changed
            // entry.
            if (!userFound)
                userEnum.PrimaryCollection.Add(ipPbxFaxUser);
            userEnum.Update();
            userEnum.FreeForReuse();
            LogMessage(TraceEventType.Information, "Fax user '{0}' {1}", ipPbxFaxUser.Name, (userFound ? "updated" : "created"));
        }
    }

    /// <summary>
    /// Extension for setting  target property when null
    /// </summary>
    static class FaxServerConfigEntryExtensions
    {
        /// <summary>
        /// Reads the bool member Is&lt;propertyName&gt;Null through a lambda compiled anew on each
        /// call. Only when that member is true does it call the public setter of propertyName
        /// through an open-instance delegate. Example: SetWhenNull("QueueScanInterval", 10) reads
        /// IsQueueScanIntervalNull and, if it is true, sets QueueScanInterval to 10.
        /// </summary>
        public static void SetWhenNull<T>(this FaxServerConfigEntry faxConfig, string propertyName, T value)
        {
            // PropertyOrField throws when no such member exists, and Lambda throws when the member
            // is not bool.
            var funcName = "Is" + propertyName + "Null";
            var entryParameter = System.Linq.Expressions.Expression.Parameter(typeof(FaxServerConfigEntry), "entry");
            var body = System.Linq.Expressions.Expression.PropertyOrField(
                entryParameter, funcName);

            var func = System.Linq.Expressions.Expression.Lambda<Func<FaxServerConfigEntry, bool>>(body, entryParameter).Compile();

            if (func(faxConfig))
            {
                // GetProperty returns null for an unknown name, so a misspelled propertyName ends
                // in a NullReferenceException.
                var setter = typeof(FaxServerConfigEntry).GetProperty(propertyName).GetSetMethod();

                // T is inferred from the argument and must match the setter's parameter type,
                // exactly so for value types. For example, passing an int for a long property
                // makes CreateDelegate throw ArgumentException.
                var setterFunc = (Action<FaxServerConfigEntry, T>)Delegate.CreateDelegate(
                    typeof(Action<FaxServerConfigEntry, T>), setter);

                setterFunc(faxConfig, value);
            }
        }
    }
}
