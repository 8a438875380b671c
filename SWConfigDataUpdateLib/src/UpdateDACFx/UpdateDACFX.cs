/*
 * Upgrades a SQL Server database to the schema in the dacpac that sits beside this assembly, then
 * runs data fixes that each depend on the database's old version. UpdateSchemaAndData reads the
 * package and stored versions and writes the expected version to the config file. It returns early
 * when the versions match, unless forced. For schema version 1000004 it saves SIP credentials and
 * drops every stored procedure before deploying, then stamps the new version and replays the
 * fixes. The fixes after deployment, apart from the SIP credential transfer, catch and trace their
 * own exceptions so one failure does not stop the rest. UpdateReport collects typed messages for
 * the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.Text;
using IpPbx.Configuration.Controller;
using IpPbx.Configuration.Controller.Adapter;
using IpPbx.Configuration.Model;
using IpPbx.Configuration.Model.Entities;
using IpPbxCDSSharedServiceLib.Security;
using SWConfigData;
using SWConfigDataLib.Datamanager;
using SWConfigDataSharedLib.Config;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataSharedLib.Globalization;
using SWConfigDataSharedLib.Security;
using SWConfigDataSharedLib.Tracing;
using SWConfigDataUpdateLib.DatabaseManager;

namespace SWConfigDataUpdateLib.UpdateDACFx
{
    /// <summary>
    /// Snapshot of one Users row taken before the schema changes; SipPassword holds the raw
    /// encrypted bytes and is an empty array, never null, when the column was NULL.
    /// </summary>
    class SipCredentials
    {
        public string SIPUserID { get; set; }
        public string SIPUserName { get; set; }
        public byte[] SipPassword { get; set; }
        public int UserID { get; set; }
    }

    /// <summary>
    /// Holds only the connection and report given to the constructor; every step opens its own
    /// connection from sdbConnection.
    /// </summary>
    class UpdateDacFx
    {
        private readonly SDBConnection sdbConnection;
        private readonly UpdateReport report;

        public UpdateDacFx(SDBConnection sdbConnection, UpdateReport report)
        {
            this.sdbConnection = sdbConnection;
            this.report = report;
        }

        /// <summary>
        /// The SIP credentials are read before the dacpac is deployed and written back only
        /// afterwards, so the list built here must survive the whole method. Any exception reaching
        /// the outer catch is traced and rethrown.
        /// </summary>
        public void UpdateSchemaAndData(STraceInfo logger, bool force)
        {
            try
            {
                // The dacpac is expected in the same directory as the executing assembly.
                var dacpacPath = new FileInfo(GetType().Assembly.Location).DirectoryName + "\\IpPbx.Database.dacpac";
                var packageVersion = Setup.GetVersion(dacpacPath, out var packageVersionText);

                var oldVersion = sdbConnection.GetCurrentDacPackVersion();

                // The site repair runs on every call, even when the version check below ends the
                // update.
                new InterSiteSyncDataAdapter(sdbConnection.ConnectionString(false)).CheckAndRepairMultipleLocalSites();

                // Always write the expected database version to the config file.
                ConfigFile.WriteExpectedDatabaseVersion(packageVersion);
                logger.Trace("UpdateSchemaAndData", string.Format("oldVersion = {0}, newVersion = {1}", oldVersion, packageVersion));
                // With force set, an identical version is redeployed and all later steps run
                // again.
                if (packageVersion.Equals(oldVersion) && !force)
                {
                    logger.Trace("UpdateSchemaAndData", "No update required");
                    return;
                }

                var schemaVersion = sdbConnection.SchemaVersion;
                // Any value below 1000004, including the 0 older databases report, is raised to
                // 1000004. For example, 0 becomes 1000004, so such a database takes the 1000004
                // branch below.
                if (schemaVersion < 1000004)
                {
                    // Old 6.3.5, etc have schemaversion 0 instead of 1000004
                    schemaVersion = 1000004;
                }

                var sipCredentialsList = new List<SipCredentials>();

                // A downgrade is only logged; deployment and the data steps still run with the
                // older package.
                if (oldVersion > packageVersion)
                {
                    //downgrade
                    Trace.WriteLine(string.Format("Downgrade database from schema {0} to {1}", oldVersion, packageVersion));
                }
                else
                {
                    //update
                    switch (schemaVersion)
                    {

                        // Only this schema version triggers pre-deploy work. Credentials must be
                        // read before the procedures are dropped and the schema is replaced.
                        case 1000004:
                            GetOldData1000004(sipCredentialsList);
                            DropAllStoredProcedures();
                            break;

                        default:
                            // nothing to do
                            break;
                    }
                }

                if (packageVersion >= new Version(12, 2, 0, 0))
                {
                    DropObsoleteTriggers1150();
                }

                //--------------------------------------------------------------------
                // set QUOTED_IDENTIFIER ON before opening sdb connection
                sdbConnection.SetDatabaseOption("QUOTED_IDENTIFIER", true);

                //--------------------------------------------------------------------
                // update DB schema 
                Trace.WriteLine("Update DB schema");

                var databaseManager = new DatabaseManager.DatabaseManager();
                // If deployment throws, the outer catch rethrows, so the schema version is not
                // stamped and no data fix runs.
                databaseManager.DeployDacPackage(sdbConnection.ConnectionString(false, true), dacpacPath, sdbConnection.DBName, null, false);

                //-------------------------------------------------------------
                // set new schema version
                //-------------------------------------------------------------
                var pdAdapter = new PlatformDataAdatper(sdbConnection.ConnectionString(false));
                // The version is stored before the data steps. An exception thrown after this
                // point, for example from the SIP credential transfer, leaves the new version
                // recorded.
                pdAdapter.SetSchemaVersion(packageVersion);

                //--------------------------------------------------------------------
                // transfer date into DB
                //--------------------------------------------------------------------

                UpdateSipCredentials1000004(sipCredentialsList);

                // Not gated by version; it matches rows by their old English texts, so on a
                // database without them it updates nothing.
                RepairAccessProfilesCreatedBy11_40();
                // This call and the three after it each compare oldVersion against their own
                // threshold and return early when it is reached.
                DeleteDurationFromOldCallJournalEntries(oldVersion);
                InsertEnabledFlagForMsPresenceSyncServiceIfNecessary(oldVersion);
                SetTrunkRecordingHandlingDefault(oldVersion);
                SetMailModeBasedOnExistingEmailConfig(oldVersion);

                if (oldVersion < new Version(12, 24))
                {
                    pdAdapter.AddDefaultLoginDeviceType(DefaultLoginDeviceType.KEMKeyColorDisabled);
                }

                report.AddMessage(ReportEntryType.Info, "DB is up to date.");
            }
            catch (Exception e)
            {
                Setup.TraceException(e, "UpdateSchemaAndData");
                throw;
            }
        }

        private void DeleteDurationFromOldCallJournalEntries(Version version)
        {
            try
            {
                // Old call journal entries have not a correct call duration because it was not fixed.
                // However, it's not possible to determine if the call duration is correct or not.
                // So we decide to delete all call durations from call journal entries.
                if (version >= new Version(12, 8))
                {
                    return;
                }

                //--------------------------------------------------------------------
                // 'new database managment'
                var dbManager = new DatabaseManager.DatabaseManager();
                var sqlStatements = new[]
                {
                    "update [dbo].[UserPhoneCalls] set StartTime = null, EndTime = null",
                    "update[dbo].[RedialItems] set StartTime = null, EndTime = null",
                };

                dbManager.executeSQLCommand(sdbConnection.ConnectionString(false), sqlStatements, true);
            }
            catch (Exception e)
            {
                // Only the message is traced; the caller goes on with the next step.
                Trace.TraceError("Exception thrown with message: " + e.Message);
            }
        }

        /// <summary>
        /// Below 13.0 only. For each HostName in the MsTeamsPresenceSync settings that has a
        /// MsTeamsUserName other than the placeholder address and no matched 'Enabled' row, both
        /// SELECTs yield a row. The union inserts one 'Enabled' entry with Default 0 and ValueDword
        /// 1, and one with Default 1 and ValueDword 0.
        /// </summary>
        private void InsertEnabledFlagForMsPresenceSyncServiceIfNecessary(Version version)
        {
            try
            {
                // Insert new entries only if the DB version is smaller than 13.0
                if (version >= new Version(13, 0))
                {
                    return;
                }

                //--------------------------------------------------------------------
                // 'new database managment'
                var dbManager = new DatabaseManager.DatabaseManager();
                var sqlStatements = new[]
                {
                "INSERT INTO [dbo].[ServiceSettings] (Service, HostName, [Key], [Default], ValueType, ValueDword, Level) SELECT 'MsTeamsPresenceSync', ServiceSettings.HostName, 'Enabled', 0, 1, 1, 0  FROM [dbo].[ServiceSettings]   left outer join ServiceSettings EnabledSettings on EnabledSettings.Service = ServiceSettings.Service and EnabledSettings.[Default] = ServiceSettings.[Default] and ServiceSettings.[Key] = EnabledSettings.[key] and EnabledSettings.[Key] = 'Enabled'   left outer join ServiceSettings UsernameSettings on UsernameSettings.Service = ServiceSettings.Service and UsernameSettings.[Default] = ServiceSettings.[Default] and UsernameSettings.HostName = ServiceSettings.HostName and UsernameSettings.[Key] = 'MsTeamsUserName' and UsernameSettings.ValueString <> 'TeamsUserWith_Presence.Read.All_Rights@MyTeamsTenant.com'     where [ServiceSettings].Service = 'MsTeamsPresenceSync' group by ServiceSettings.HostName having count(EnabledSettings.Service) = 0 and count(UsernameSettings.Service) >0 "
                + " union "
                + "  SELECT 'MsTeamsPresenceSync', ServiceSettings.HostName, 'Enabled', 1, 1, 0, 0 FROM [dbo].[ServiceSettings] left outer join ServiceSettings EnabledSettings on EnabledSettings.Service = ServiceSettings.Service and EnabledSettings.[Default] = ServiceSettings.[Default] and ServiceSettings.[Key] = EnabledSettings.[key] and EnabledSettings.[Key] = 'Enabled'  left outer join ServiceSettings UsernameSettings on UsernameSettings.Service = ServiceSettings.Service and UsernameSettings.[Default] = ServiceSettings.[Default] and UsernameSettings.HostName = ServiceSettings.HostName and UsernameSettings.[Key] = 'MsTeamsUserName' and UsernameSettings.ValueString <> 'TeamsUserWith_Presence.Read.All_Rights@MyTeamsTenant.com'   where [ServiceSettings].Service = 'MsTeamsPresenceSync'   group by ServiceSettings.HostName  having count(EnabledSettings.Service) = 0 and count(UsernameSettings.Service) >0 ",
            };

                dbManager.executeSQLCommand(sdbConnection.ConnectionString(false), sqlStatements, true);
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception thrown with message: " + e.Message);
            }
        }

        /// <summary>
        /// Below 12.15 only. RecFileHandling becomes 2 when RecAll is non-zero or RecAutoNumbers or
        /// RecDTMFOn is set, and 1 otherwise. For example, RecAll 0 with both others NULL gives 1,
        /// and RecAll 1 gives 2.
        /// </summary>
        private void SetTrunkRecordingHandlingDefault(Version version)
        {
            try
            {
                if (version >= new Version(12, 15))
                {
                    return;
                }

                //--------------------------------------------------------------------
                // 'new database managment'
                var dbManager = new DatabaseManager.DatabaseManager();
                var sqlStatements = new[]
                {
                    "update [dbo].[GlobalConfig] set [RecFileHandling] = case when RecAll<>0 OR RecAutoNumbers is not null or RecDTMFOn is not null THEN 2 ELSE 1 END",
                };

                dbManager.executeSQLCommand(sdbConnection.ConnectionString(false), sqlStatements, true);
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception thrown with message: " + e.Message);
            }
        }

        /// <summary>
        /// Nothing is renamed when the resource culture is en-GB. Otherwise each default profile
        /// whose name and description both still equal the English texts is renamed to the
        /// localized ones, so edited profiles stay untouched.
        /// </summary>
        private void RepairAccessProfilesCreatedBy11_40()
        {
            if (SResourceManager.Culture().Equals(CultureInfo.GetCultureInfo("en-GB")))
            {
                return;
            }

            // The connection is not in a using block; the finally below closes it on every path.
            var connection = new SqlConnection(sdbConnection.ConnectionString(false));

            var resourceTuples = new List<(string OldName, string OldDescription, string NewName, string NewDescription)>()
            {
                ("Deny all calls",                  "Default profile allowing no calls at all.",                        SResourceManager.Localize(SStringResources.profiles_deny_all_calls_name),           SResourceManager.Localize(SStringResources.profiles_deny_all_calls_description)),
                ("European destinations",           "Default profile allowing calls to all internal and european destinations.",        SResourceManager.Localize(SStringResources.profiles_european_destinations_name),    SResourceManager.Localize(SStringResources.profiles_european_destinations_description)),
                ("Internal destinations",           "Default profile allowing calls only to internal destinations.",                    SResourceManager.Localize(SStringResources.profiles_internal_destinations_name),    SResourceManager.Localize(SStringResources.profiles_internal_destinations_description)),
                ("Local destinations",              "Default profile allowing calls only to internal and local destinations.",          SResourceManager.Localize(SStringResources.profiles_local_destinations_name),       SResourceManager.Localize(SStringResources.profiles_local_destinations_description)),
                ("National destinations",           "Default profile allowing calls to internal and all national destinations.",        SResourceManager.Localize(SStringResources.profiles_national_destinations_name),    SResourceManager.Localize(SStringResources.profiles_national_destinations_description)),
                ("No call restrictions",            "Default profile allowing calls to all destinations.",                              SResourceManager.Localize(SStringResources.profiles_no_call_restrictions_name),     SResourceManager.Localize(SStringResources.profiles_no_call_restrictions_description))
            };
            
            try
            {
                connection.Open();

                // One UPDATE per tuple. A null localized text is written as an empty string. An
                // exception stops the remaining tuples and the location rename, and is only
                // traced.
                foreach (var tuple in resourceTuples)
                {
                    var command = new SqlCommand("UPDATE dbo.profiles SET Name = @new_name , Description = @new_description WHERE Name = @old_name and Description = @old_description", 
                                                connection);
                    command.Parameters.AddWithValue("@new_name", tuple.NewName ?? string.Empty);
                    command.Parameters.AddWithValue("@new_description", tuple.NewDescription ?? string.Empty);
                    command.Parameters.AddWithValue("@old_name", tuple.OldName);
                    command.Parameters.AddWithValue("@old_description", tuple.OldDescription);

                    command.ExecuteNonQuery();
                }

                var localizedDefaultLocationName = SResourceManager.Localize(SStringResources.default_location);
                // Only a location still named exactly 'DefaultLocation' is renamed.
                var locationCommand = new SqlCommand("UPDATE dbo.Locations SET Name=@name WHERE Name='DefaultLocation'", connection);
                locationCommand.Parameters.AddWithValue("@name", localizedDefaultLocationName ?? string.Empty);
                locationCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception thrown with message: " + e.Message);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Writes each saved credential back as an MD5 hash built from the SIP user name, the
        /// default SIP realm and the DES-decrypted password. There is no catch here, so a failure
        /// reaches UpdateSchemaAndData and is rethrown.
        /// </summary>
        private void UpdateSipCredentials1000004(List<SipCredentials> sipCredentialsList)
        {
            if (sipCredentialsList == null || sipCredentialsList.Count == 0)
            {
                return;
            }

            var dataset = new DataSetGlobalConfig();
            new DMGlobalConfig(sdbConnection.ConnectionString(false)).fillDataSet(ref dataset);
            // Takes the realm from the first GlobalConfig row; at least one row must exist.
            var sipRealm = dataset.GlobalConfig[0].DefaultSIPRealm;

            // The old encrypted SIP passwords are decrypted to calculate the md5 sip password hash.
            var userAdapter = new UserDataAdapter(sdbConnection.ConnectionString(false));
            var sCrypt = new SCrypt();

            foreach (var sipCredentials in sipCredentialsList)
            {
                // An empty byte array, which stands for a NULL column, is hashed as an empty
                // password rather than decrypted.
                var decryptedPassword = sipCredentials.SipPassword.Length == 0 ? string.Empty : sCrypt.DecryptDES(sipCredentials.SipPassword);
                var sip = new IpPbx.Configuration.Model.SipCredentials
                {
                    UserID = sipCredentials.UserID,
                    DeviceConfigType = DeviceConfigType.LineRegister,
                    DeviceID = "",
                    SIPUserID = sipCredentials.SIPUserID,
                    SIPUserName = sipCredentials.SIPUserName,
                    SipPasswordHash = PasswordHasher.Md5HashPassword(sipCredentials.SIPUserName, sipRealm, decryptedPassword),
                };
                // Each user is stored as a LineRegister entry with an empty DeviceID.
                userAdapter.PutSipCredentials(sip);
            }
            report.AddMessage(ReportEntryType.Info, "Data update for 1000004 Done");
        }

        /// <summary>
        /// Appends to the caller's list; the WHERE clause skips NULL and empty SIPUserID, so
        /// GetString(1) gets a value. NULL password and NULL user name become an empty array and an
        /// empty string.
        /// </summary>
        private void GetOldData1000004(List<SipCredentials> sipCredentialsList)
        {
            Trace.WriteLine("GetOldData1000004", "()");

            using (var connection = new SqlConnection(sdbConnection.ConnectionString(false)))
            {
                connection.Open();

                using (var command = new SqlCommand("Select UserID, SIPUserID, SIPPassword, SIPUserName FROM dbo.Users WHERE (SIPUserID is not null and SIPUserID != '')", connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            sipCredentialsList.Add(new SipCredentials
                            {
                                UserID = reader.GetInt32(0),
                                SIPUserID = reader.GetString(1),
                                SipPassword = reader.IsDBNull(2) ? new byte[0] : (byte[])reader[2],
                                SIPUserName = reader.IsDBNull(3) ? string.Empty : reader.GetString(3)
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not wrapped in a try, so a failure aborts the update through UpdateSchemaAndData.
        /// </summary>
        public void DropAllStoredProcedures()
        {
            Trace.WriteLine("DropAllStoredProcedures...");

            using (var connection = new SqlConnection(sdbConnection.ConnectionString(false, false)))
            {
                var procedureNames = new List<string>();
                connection.Open();

                // The names are collected first and dropped after the reader closes, since a
                // SqlConnection cannot run a second command while a reader is open on it unless
                // MARS is enabled.
                using (var command = new SqlCommand("select SPECIFIC_NAME  from information_schema.routines where routine_type = 'PROCEDURE'", connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            procedureNames.Add(reader.GetString(0));
                        }
                    }
                }

                foreach (var procedureName in procedureNames)
                {
                    // Every procedure is addressed in the dbo schema, and ']' is doubled for
                    // bracket quoting, so a]b becomes [dbo].[a]]b]. The OBJECT_ID guard turns
                    // names not found there into no-ops.
                    var quotedName = "[dbo].[" + procedureName.Replace("]", "]]") + "]";
                    var dropCommand = new SqlCommand("IF OBJECT_ID(@name) IS NOT NULL DROP PROCEDURE " + quotedName, connection);
                    dropCommand.Parameters.AddWithValue("@name", quotedName);
                    dropCommand.ExecuteNonQuery();
                    Trace.WriteLine("DropAllStoredProcedures: " + procedureName + " dropped");
                }
            }
        }

        /// <summary>
        /// Removes three fixed triggers; IF EXISTS makes a missing trigger a no-op, and the trace
        /// line is written either way.
        /// </summary>
        public void DropObsoleteTriggers1150()
        {
            Trace.WriteLine("DropObsoleteTriggers1150...");

            try
            {
                using (var connection = new SqlConnection(sdbConnection.ConnectionString(false, false)))
                {
                    connection.Open();

                    new SqlCommand("IF EXISTS(SELECT* FROM sys.triggers WHERE name = '{name}') DROP TRIGGER [dbo].[{name}]".Replace("{name}", "swpbx_checkMaxUserOfFeatureProfile_Insert"), connection).ExecuteNonQuery();
                    Trace.WriteLine("DropObsoleteTriggers1150 [swpbx_checkMaxUserOfFeatureProfile_Insert] dropped");
                    new SqlCommand("IF EXISTS(SELECT* FROM sys.triggers WHERE name = '{name}') DROP TRIGGER [dbo].[{name}]".Replace("{name}", "swpbx_checkMaxUserOfFeatureProfile_Update"), connection).ExecuteNonQuery();
                    Trace.WriteLine("DropObsoleteTriggers1150 [swpbx_checkMaxUserOfFeatureProfile_Update] dropped");
                    new SqlCommand("IF EXISTS(SELECT* FROM sys.triggers WHERE name = '{name}') DROP TRIGGER [dbo].[{name}]".Replace("{name}", "swpbx_checkMaxUsers"), connection).ExecuteNonQuery();
                    Trace.WriteLine("DropObsoleteTriggers1150 [swpbx_checkMaxUsers] dropped");
                }
            }
            catch (Exception e)
            {
                // The first failure skips the remaining drops and is only traced, so the update
                // continues.
                Trace.WriteLine("DropObsoleteTriggers1150 failed with: " + e.Message);
            }
        }

        /// <summary>
        /// For existing installations with email configuration, we need to set MailMode to 1 to ensure backward compatibility.
        /// Previously, email notifications were used if the email was configured without specific mail mode consideration.
        /// </summary>
        internal static void SetMailModeBasedOnExistingEmailConfig(SDBConnection connection, Version version)
        {
            // Static and taking the connection as a parameter, so it runs without an UpdateDacFx
            // instance. The instance overload below forwards to it.
            try
            {
                if (version >= new Version(12, 24))
                {
                    return;
                }

                Trace.WriteLine("SetMailModeBasedOnExistingEmailConfig: Setting MailMode to 1 for existing email configurations...");

                var dbManager = new DatabaseManager.DatabaseManager();
                // MailMode becomes 1 only when mail server and sender address are non-empty,
                // SmtpPort is positive, and MailMode is NULL or 0. A MailMode already set to
                // another value is kept.
                var sqlStatements = new[]
                {
                    "UPDATE [dbo].[GlobalConfig] SET [MailMode] = 1 WHERE [MailServer] IS NOT NULL AND [MailServer] <> '' AND [VoiceMailSenderAddress] IS NOT NULL AND [VoiceMailSenderAddress] <> '' AND [SmtpPort] IS NOT NULL AND [SmtpPort] > 0 AND ([MailMode] IS NULL OR [MailMode] = 0)",
                };

                dbManager.executeSQLCommand(connection.ConnectionString(false), sqlStatements, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SetMailModeBasedOnExistingEmailConfig failed with: " + ex.Message);
            }
        }

        private void SetMailModeBasedOnExistingEmailConfig(Version version)
        {
            SetMailModeBasedOnExistingEmailConfig(sdbConnection, version);
        }
    }

    /// <summary>
    /// An ArrayList of UpdateReportEntry objects. Report casts every element, so adding anything
    /// else through the inherited Add makes Report throw InvalidCastException.
    /// </summary>
    public class UpdateReport : ArrayList
    {
        internal class UpdateReportEntry
        {
            public string Message;
            public ReportEntryType ReportEntryType;

            public UpdateReportEntry(ReportEntryType reportEntryType, string message)
            {
                Message = message;
                ReportEntryType = reportEntryType;
            }
        }

        public UpdateReport()
            : base()
        {
        }

        public void AddMessage(ReportEntryType type, string message)
        {
            Add(new UpdateReportEntry(type, message));
        }

        /// <summary>
        /// Returns the matching messages in insertion order, one per line, or an empty string when
        /// none match.
        /// </summary>
        public string Report(ReportEntryType reportEntryType)
        {
            var sb = new StringBuilder();

            foreach (UpdateReportEntry updateReportEntry in this)
            {
                // The argument is used as a bit mask: an entry is included when its type shares
                // any bit with it, so a combined mask selects several types at once.
                if ((updateReportEntry.ReportEntryType & reportEntryType) > 0)
                {
                    sb.AppendLine(updateReportEntry.Message);
                }
            }

            return sb.ToString();
        }

    }
}
