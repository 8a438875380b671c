/*
 * Installs and maintains the configuration database and the services around it. It creates,
 * restores and upgrades the main and reporting databases from dacpac files, grants SQL logins and
 * stores connection strings in the registry. It also seeds static configuration and default
 * profiles, binds TLS certificates to HTTP ports, prepares the AD LDS global phonebook and uploads
 * vendor provisioning packages. Each instance holds two connections to one database, a production
 * SQL login and an admin connection, and most steps run through one or the other. Long steps
 * report through OnProgress, and the file-scope helpers expect StartImportOfScope before AddFileEx
 * and the remaining-file calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using IpPbx.Certificate;
using IpPbx.Configuration.Controller;
using IpPbx.Configuration.Controller.Adapter;
using IpPbx.Configuration.Controller.FileAdapter;
using IpPbx.Configuration.Controller.Port.FileAdapter;
using IpPbx.Configuration.Model;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Info;
using IpPbx.DCF.Provisioning.Model;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.DCF;
using SWConfigDataClientLib.Proxies.Files;
using SWConfigDataClientLib.SProxyObject;
using SWConfigDataLib.Config;
using SWConfigDataLib.Datamanager;
using SWConfigDataLib.Factories;
using SWConfigDataLib.File;
using SWConfigDataLib.License;
using SWConfigDataSharedLib;
using SWConfigDataSharedLib.Config;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataSharedLib.Extensions;
using SWConfigDataSharedLib.Globalization;
using SWConfigDataSharedLib.Security;
using SWConfigDataSharedLib.Tracing;
using SWConfigDataSharedLib.Win32;
using SWConfigDataUpdateLib.CDSManager;
using SWConfigDataUpdateLib.DatabaseManager;
using SWConfigDataUpdateLib.LDAPS;
using SWConfigDataWSLib.ChangeManagement.Logging;
using SWConfigDataWSLib.Security;
using SWConfigDataWSLib.Server.FileDataLocations;
using SWCWSRegistration = SWConfigDataUpdateLib.WSServerRegistration;
using FileScope = SWConfigDataLib.Datamanager.FileScope;
using TraceLevel = System.Diagnostics.TraceLevel;

namespace SWConfigDataUpdateLib.UpdateDACFx
{
    // ****************************************************************************************************************
    public class Setup
    {
        private const Int32 MinimumRepairSchemaVersion = 900008;

        /// <summary>
        /// Option codes for the ADSI SetOption calls in SetAdLdsUserPassword. One selects the port
        /// the password is sent over and the other the password encoding method; the clear-text
        /// encoding value below goes with the method option.
        /// </summary>
        private const long ADS_OPTION_PASSWORD_PORTNUMBER = 6L;
        private const long ADS_OPTION_PASSWORD_METHOD = 7L;
        private const int ADS_PASSWORD_ENCODE_CLEAR = 1;

        /// <summary>
        /// Section and subsection that hold the LDAP settings in global configuration. AdLdsSection
        /// is also reused as the section for the licensing client id, server type and license
        /// server port read elsewhere in this class.
        /// </summary>
        private const string AdLdsSection = "Server";
        private const string AdLdsSubSection = "Ldap";
        private const string AdLdsKeyPort = "LdapPort";
        private const string AdLdsKeyDn = "LdapDn";
        private const string AdLdsKeyAdminPassword = "LdapAdminPassword";
        private const string AdLdsKeyReaderPassword = "LdapReaderPassword";
        private const string AdLdsKeyLdapGlobalPhonebookDn = "LdapGlobalPhonebookDn";
        private const string AdLdsKeyLdapAdminDn = "LdapAdminDn";
        private const string AdLdsKeyLdapReaderDn = "LdapReaderDn";
        /// <summary>
        /// Base distinguished name used when no LdapDn value is stored. CheckStaticConfigurationCDS
        /// builds the administrator, reader and phonebook DNs on top of it; for example, the reader
        /// default becomes CN=Reader followed by this base.
        /// </summary>
        private const string AdLdsValueDn = "O=velvodex";
        private const string AdLdsAdministratorName = "Administrator";
        private const string AdLdsReaderName = "Reader";
        private const string AdLdsGlobalPhonebookContainerName = "CN=GlobalPhonebook";
        /// <summary>
        /// Plain LDAP and LDAPS ports. CheckStaticConfigurationCDS rewrites a stored 389 to 636,
        /// while ConfigureAdLds still connects to the local instance on 389 and the generated AD
        /// LDS install file keeps 389 as its non-SSL port.
        /// </summary>
        private const int DefaultPortLdap = 389;
        private const int DefaultPortLdaps = 636;

        /// <summary>
        /// Trace source shared by every static and instance method of this class.
        /// </summary>
        static STraceInfo ClassTrace = new STraceInfo(TraceModules.CDS, typeof(Setup));

        /// <summary>
        /// Registry key name passed to SDBConnection both when reading and when writing stored
        /// connections. Changing it would separate the read side from values written under the old
        /// name.
        /// </summary>
        internal static string key = "Ippbx ConfigDataStore Configuration";

        /// <summary>
        /// The default admin profile name
        /// </summary>
        public static string DefaultAdminProfile = "IpPbxAdministrator";

        /// <summary>
        /// The default user admin profile name
        /// </summary>
        public static string DefaultUserAdminProfile = "none";

        /// <summary>
        /// The default user and global multiprofile name
        /// </summary>
        public static string DefaultFeatureProfile = "Advanced";

        /// <summary>
        /// The default empty global multiprofile name
        /// </summary>
        public static string DefaultEmptyFeatureProfile = "Empty";

        /// <summary>
        /// Profile related to Ippbx service
        /// </summary>
        public static string IpPbxSrvProfile = "IpPbxServer";

        /// <summary>
        /// Name and newest schema version of one database found by GetAllIppbxDatabases; instances
        /// can only be created inside this assembly.
        /// </summary>
        public class IpPbxDataBase
        {
            private string m_Name;

            private Int32 m_SchemaVersion;

            public string Name
            {
                get { return m_Name; }
            }

            public Int32 SchemaVersion
            {
                get { return m_SchemaVersion; }
            }

            internal IpPbxDataBase(string name, Int32 SchemaVersion)
            {
                m_Name = name;
                m_SchemaVersion = SchemaVersion;
            }
        }

        #region Members

        /// <summary>
        /// Production connection, normally a SQL login. CheckDBSecurity may generate its password,
        /// and WriteConnectionString tests it and stores it. The constructors require it to target
        /// the same instance and database as the admin connection.
        /// </summary>
        private SDBConnection m_CDSDBConnection;
        /// <summary>
        /// Admin connection to the same database, used to create, deploy, change options and grant
        /// logins. The registry-based constructor switches it to integrated security, so these
        /// steps run as the current Windows user.
        /// </summary>
        private SDBConnection m_CDSDBConnectionAdmin;
        /// <summary>
        /// Client library configured in InitMembers to reach the service on this machine over
        /// net.tcp with Windows authentication.
        /// </summary>
        private LibManager m_LibManager;
        /// <summary>
        /// Authenticated Windows identity captured at construction. CreateDatabase and
        /// restoreDatabase grant it the default admin profile.
        /// </summary>
        private WindowsIdentity m_CurrentUser;

        /// <summary>
        /// Used by restoreDatabase to stop the service before the database is replaced.
        /// </summary>
        private CDSManager.CDSManager m_CDSManager;
        private string m_CDSServer;
        private ushort m_TCPPort;

        /// <summary>
        /// Ids of files that were in the scope passed to StartImportOfScope and have not been
        /// re-added through AddFileEx since then. It is null before that call and again after
        /// DeleteRemainingFileIdsInScope.
        /// </summary>
        private HashSet<Guid> _scopeFileIds;

        #endregion

        public delegate void OnProgressEventHandler(Object sender, ProgressEvent arg);

        /// <summary>
        /// Raised synchronously on the calling thread inside each setup step, so an exception
        /// thrown by a handler propagates into that step.
        /// </summary>
        public event OnProgressEventHandler OnProgress;

        /// <summary>
        /// Forwards one progress step to the subscribers, if any. The ProgressEvent constructor
        /// takes the estimated total before the current count, and the arguments are passed in that
        /// order.
        /// </summary>
        internal void onProgress(SStringResources maincategory, SStringResources subcategory, int Current, int Estimated)
        {
            if (OnProgress != null)
                OnProgress(this, new ProgressEvent(maincategory, subcategory, Estimated, Current));
        }

        /// <summary>
        /// Snapshot of one progress step. The category texts are localized only when read, and
        /// SStringResources.None yields an empty string.
        /// </summary>
        public class ProgressEvent : EventArgs
        {
            private SStringResources m_MainCategory;
            private SStringResources m_SubCategory;
            private int m_Estimated = 0;
            private int m_Current = 0;

            internal ProgressEvent(SStringResources category, SStringResources subcategory, int Estimated, int Current)
            {
                m_Current = Current;
                m_Estimated = Estimated;
                m_MainCategory = category;
                m_SubCategory = subcategory;
            }

            public string MainCategory
            {
                get
                {
                    if (m_MainCategory != SStringResources.None)
                        return SResourceManager.Localize(m_MainCategory);
                    else
                        return "";
                }
            }

            public string SubCategory
            {
                get
                {
                    if (m_SubCategory != SStringResources.None)
                        return SResourceManager.Localize(m_SubCategory);
                    else
                        return "";
                }
            }

            public int EstimatedCount
            {
                get { return m_Estimated; }
            }

            public int CurrentlyDone
            {
                get { return m_Current; }
            }

            /// <summary>
            /// Percentage done as a decimal, or 0 when the total is 0. For example, 3 of 8 steps
            /// gives 3 / 8 * 100 = 37.5.
            /// </summary>
            public decimal CurrentPercentage
            {
                get
                {
                    if (m_Estimated == 0)
                        return Decimal.Zero;

                    return Decimal.Multiply(Decimal.Divide(m_Current, m_Estimated),
                                            new Decimal(100));
                }
            }

            ///<summary>
            /// Verbose representation
            ///</summary>
            public string Verbose()
            {
                return ToString();
            }

            ///<summary>
            /// string representation
            ///</summary>
            public override string ToString()
            {
                return string.Format("ProgressEvent {0}, {1}: {2}/{3} ({4})", MainCategory, SubCategory, CurrentlyDone,
                                     EstimatedCount, CurrentPercentage);
            }
        }

        public enum DatabaseType
        {
            IpPbx = 0,
            Reporting = 1
        }

        /// <summary>
        /// Outcome of GetUserCount. A negative count from the user manager maps to
        /// UserTableNotFound, and any exception maps to DatabaseNotReachable.
        /// </summary>
        public enum GetUserCountResult
        {
            Valid = 0,

            DatabaseNotReachable = 1,

            UserTableNotFound = 2
        }

        /// <summary>
        /// Result of GetReplicationInfo. Values are combined with bitwise OR and tested with AND,
        /// so Publication and Subscriber can both be set.
        /// </summary>
        public enum ReplicationType
        {
            None = 0,
            Publication = 1,
            Subscriber = 2
        }

        /// <summary>
        /// CDS Server
        /// </summary>
        public string CDSServer
        {
            get { return m_CDSServer; }
            set { m_CDSServer = value; }
        }

        /// <summary>
        /// CDS Server Port
        /// </summary>
        public ushort TCPPort
        {
            get { return m_TCPPort; }
            set { m_TCPPort = value; }
        }

        /// <summary>
        /// Current User
        /// </summary>
        public IIdentity CurrentUser
        {
            get { return m_CurrentUser; }
        }

        /// <summary>
        /// Messages of the last update. UpdateFromOlderVersion and restoreDatabase replace it with
        /// a fresh report early in their run, so Report then describes only that run.
        /// </summary>
        private UpdateReport m_report;

        public UpdateReport Report
        {
            get
            {
                return m_report;
            }
        }

        #region Constructor

        /// <summary>
        /// Targets the local service on the default port and, through the two-argument constructor,
        /// reads both connections from the registry.
        /// </summary>
        public Setup()
            : this("127.0.0.1", (ushort)LibManager.DefaultTCPPort)
        {
        }

        /// <summary>
        /// Konstruktor for testzwecke.
        /// </summary>
        public Setup(string CDSServer, SDBConnection productionConnection, SDBConnection adminConnection)
            : this(CDSServer, (ushort)LibManager.DefaultTCPPort, productionConnection, adminConnection)
        {
        }

        /// <summary>
        /// Uses the given connections as they are. Both must name the same instance and database,
        /// compared case-insensitively, so admin work and the stored production connection cannot
        /// point at different databases. The production side must use a SQL login unless
        /// integrationTest is set, which matches WriteConnectionString refusing to store integrated
        /// security.
        /// </summary>
        public Setup(string CDSServer, ushort TCPPort, SDBConnection productionConnection, SDBConnection adminConnection, bool integrationTest = false)
        {
            m_CDSServer = CDSServer;
            m_TCPPort = TCPPort;
            m_CDSManager = new CDSManager.CDSManager();
            m_LibManager = new LibManager();
            m_report = new UpdateReport();

            m_CDSDBConnection = productionConnection;
            m_CDSDBConnectionAdmin = adminConnection;

            if (!productionConnection.DBInstance.ToLower().Equals(adminConnection.DBInstance.ToLower()))
                throw new SArgumentException("ProductionConnection and AdminConnection must have same DBInstance");

            if (!productionConnection.DBName.ToLower().Equals(adminConnection.DBName.ToLower()))
                throw new SArgumentException("ProductionConnection and AdminConnection must have same DBName");

            if (productionConnection.IntegratedSecurity && !integrationTest)
                throw new SArgumentException("ProductionConnection cannot use intergrated Security");

            // Fails if the current Windows identity is not authenticated, so every Setup object
            // has a user to grant admin rights to.
            InitMembers();
        }

        public Setup(string CDSServer)
            : this(CDSServer, (ushort)LibManager.DefaultTCPPort)
        {
        }

        /// <summary>
        /// Reads the production connection from the registry, after a possible migration from the
        /// 32-bit view. The admin connection is built from the same connection string with
        /// integrated security turned on, so both target the same instance and database by
        /// construction.
        /// </summary>
        public Setup(string CDSServer, ushort TCPPort)
        {
            ClassTrace.TraceInfo("Setup", "({0},{1})", CDSServer, TCPPort);

            m_CDSServer = CDSServer;
            m_TCPPort = TCPPort;
            m_CDSManager = new CDSManager.CDSManager();
            m_LibManager = new LibManager();
            m_report = new UpdateReport();

            // Throws the registry read error when no configuration is stored; the exception is
            // rethrown unchanged by the helper.
            m_CDSDBConnection = GetCurrentDatabaseConfigurationFromRegistry(SDBConnection.ConnectionType.IpPbx);
            // A separate object is built from the connection string, so a password later set on
            // the production connection does not change the admin one.
            m_CDSDBConnectionAdmin = new SDBConnection(m_CDSDBConnection.ConnectionString(false));

            // The admin copy keeps instance and database but authenticates as the current Windows
            // user, so creation and grants do not use the stored SQL login.
            m_CDSDBConnectionAdmin.IntegratedSecurity = true;

            InitMembers();
        }

        /// <summary>
        /// Common tail of the registry and injection constructors. It captures the caller's
        /// identity and points the library client at this machine over net.tcp with Windows
        /// authentication.
        /// </summary>
        private void InitMembers()
        {
            if (WindowsIdentity.GetCurrent().IsAuthenticated)
                m_CurrentUser = WindowsIdentity.GetCurrent();
            else
                throw new SSystemException("Cannot retrieve the current user context");

            // The base URL is the local machine name, so the library client talks to this host
            // whatever CDSServer holds.
            m_LibManager.WSBaseUrl = Environment.MachineName;
            m_LibManager.AuthenticationMode = AuthenticationMode.Windows;
            m_LibManager.BaseProtocol = BaseProtocol.net_tcp;
        }

        /// <summary>
        /// Public and static so callers can read the stored connection without a Setup. A 32-bit
        /// registry configuration is moved to the 64-bit view before reading. Read failures are
        /// traced, with the full exception only at verbose level, and rethrown unchanged.
        /// </summary>
        public static SDBConnection GetCurrentDatabaseConfigurationFromRegistry(SDBConnection.ConnectionType connectionType)
        {
            ClassTrace.Trace("Setup", "GetCurrentDatabaseConfigurationFromRegistry");
            if (DBConfig.MigrateRegistryConfigurationTo64Bit())
            {
                ClassTrace.TraceInfo("Setup", "####### Migrated CDS registry configuration from 32bit to 64bit #########");
            }

            try
            {
                return SDBConnection.FromRegistry(key, connectionType);
            }
            catch (Exception exc)
            {
                ClassTrace.TraceWarning(exc.Message);
                if (ClassTrace.TraceSwitch.TraceVerbose)
                    ClassTrace.TraceException(exc, true);

                throw;
            }
        }

        /// <summary>
        /// Returns all Databases on the given DatabaseServer having the IpPbx schema.
        /// </summary>
        /// <param name="connection">DataBase server connection. Can be (local),. or 127.0.0.1</param>
        [Obsolete("Use class SDBConnection to enumerate databases.")]
        public static IpPbxDataBase[] GetAllIppbxDatabases(SDBConnection connection)
        {
            // A database counts as a match when it has a RedialItems table and a SchemaVersion
            // table whose newest row holds an Int32 version.
            ArrayList foundDatabases = new ArrayList();

            // Opened before the try, so a connection failure goes straight to the caller; the
            // finally only covers a connection that opened.
            SqlConnection conn = new SqlConnection(connection.ConnectionString(false, true));
            conn.Open();
            try
            {
                StringCollection DBNames = new StringCollection();

                // All names are read and the reader closed before probing, because the
                // per-database commands reuse this connection, which cannot run a new command
                // while a reader is still open on it.
                SqlCommand cmd = new SqlCommand("select name from dbo.sysdatabases", conn);

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    DBNames.Add(reader.GetValue(0).ToString());
                }
                reader.Close();

                foreach (string db in DBNames)
                {
                    try
                    {
                        // Brackets the name and doubles any closing bracket so it can be placed in
                        // the query text; for example, a]b becomes [a]]b].
                        string quotedDb = "[" + db.Replace("]", "]]") + "]";
                        // First cehck if it's a valid database
                        cmd = new SqlCommand(String.Format("Select Count(*) from {0}.dbo.RedialItems", quotedDb), conn);
                        // Used only as a probe: the count is discarded, but the query throws when
                        // the table is missing, and the empty catch then skips this database.
                        Object check = cmd.ExecuteScalar();
                        // then check for SchemaVersion
                        cmd = new SqlCommand(
                            String.Format(
                                "Select Version from {0}.dbo.SchemaVersion where DateTime = (Select Max(DateTime) from {0}.dbo.SchemaVersion)",
                                quotedDb), conn);
                        // Reads the version from the row with the newest DateTime. A NULL or
                        // non-integer result fails the type test, and the database is left out.
                        check = cmd.ExecuteScalar();
                        if (check is Int32)
                        {
                            foundDatabases.Add(new IpPbxDataBase(db, (Int32)check));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Copies the untyped list into a typed array; an empty array is returned when
                // nothing matched.
                IpPbxDataBase[] result = new IpPbxDataBase[foundDatabases.Count];
                int i = 0;
                foreach (IpPbxDataBase db in foundDatabases)
                {
                    result[i++] = db;
                }
                return result;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
        }

        /// <summary>
        /// Uploads all vendor packages in the installer EXE directory.
        /// </summary>
        /// <param name="libManager"></param>
        public void UploadVendorPackages(LibManager libManager)
        {
            // Packages are searched next to the running application's base directory, not in the
            // process's current working directory.
            ClassTrace.Trace("UploadVendorPackages", string.Empty, string.Empty);

            DirectoryInfo currentDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            ClassTrace.Trace("UploadVendorPackages", "Working dir is: {0}", currentDirectory);

            //First get all vendor package files directly from working dir
            FileInfo[] vendorFilesFromWorkingDir = currentDirectory.GetFiles("IpPbx.DCF.Provisioning.*.zip");

            //No vendor packages found
            if (vendorFilesFromWorkingDir.Length == 0)
            {
                ClassTrace.TraceWarning("UploadVendorPackages", "No vendor packages found in {0}", currentDirectory.FullName);
                return;
            }

            ClassTrace.Trace((vendorFilesFromWorkingDir.Length).ToString() + " vendor packages found for possible upload");

            //Get content info for all package files and store them in a dictionary
            Dictionary<String, Content> availableVendorPackages = new Dictionary<string, Content>();
            // Every matching zip is extracted and its content description read before any upload.
            // The map is keyed by package id, so when two files declare the same id only the later
            // one is kept.
            foreach (FileInfo vendorFile in vendorFilesFromWorkingDir)
            {
                // The vendor name is the file name between the fixed prefix and .zip; for example,
                // IpPbx.DCF.Provisioning.X.zip gives X. It also names the temp extraction folder.
                String vendorName = Path.GetFileNameWithoutExtension(vendorFile.Name).Substring("IpPbx.DCF.Provisioning.".Length);
                Content vendorContent = GetVendorPackageContent(vendorName, vendorFile.FullName);

                // Packages without a readable content.xml come back as null and are skipped here;
                // the reason is traced inside GetVendorPackageContent.
                if (vendorContent != null)
                {
                    availableVendorPackages[vendorContent.PackageId] = vendorContent;
                }
            }

            int count = 0;
            // The pool is cleared and the request timeout raised to 50 000 ms before the uploads,
            // and every facade call below goes through this libManager.
            libManager.ClearPool();
            libManager.RequestTimeout = 50000; // 50 s should be more than enough to upload a vendor package file
            PlatformDataAdatper platformDataAdapter = new PlatformDataAdatper();

            foreach (var packageContent in availableVendorPackages.Values)
            {
                // Finds the stored package with the same id that is not marked deleted. The
                // package list is fetched again for each package.
                VendorPackage packageInDb = platformDataAdapter.GetVendorPackages().FirstOrDefault(x => x.PackageId == packageContent.PackageId && x.State != VendorPackageState.Deleted);

                DirectoryInfo tempDirectory = new DirectoryInfo(Path.GetTempPath());
                // This folder must still hold the files extracted by GetVendorPackageContent,
                // because UploadVendorPackage zips it again. Here it is derived from the
                // VendorName in content.xml.
                DirectoryInfo unzippedDirectory = new DirectoryInfo(Path.Combine(tempDirectory.FullName, packageContent.VendorName));

                // UploadVendorPackage either returns true or throws, so one failing upload stops
                // the loop and the packages after it are not processed.
                if (UploadVendorPackage(libManager, tempDirectory, packageContent, unzippedDirectory, packageInDb))
                {
                    count++;
                }
            }

            ClassTrace.Trace("UploadVendorPackages", "{0} packages uploaded.", count);
        }

        /// <summary>
        /// Extracts one package into a temp folder named after the vendor, replacing any earlier
        /// extraction, and deserializes its content.xml. Any failure, including a corrupt archive,
        /// is traced and turned into null, so callers get either a package description or nothing.
        /// </summary>
        private Content GetVendorPackageContent(String vendorName, String vendorPackagePath)
        {
            ClassTrace.Trace("GetVendorPackageContent", string.Empty, string.Empty);
            ClassTrace.Trace("GetVendorPackageContent", "Check vendor package {0}", vendorPackagePath);

            try
            {
                DirectoryInfo tempDirectory = new DirectoryInfo(Path.GetTempPath());
                DirectoryInfo unzippedDirectory = new DirectoryInfo(Path.Combine(tempDirectory.FullName, vendorName));
                // ExtractToDirectory fails when target files already exist, so a leftover folder
                // from an earlier run is removed first.
                if (unzippedDirectory.Exists)
                {
                    unzippedDirectory.Delete(true);
                }

                // The folder is recreated empty and the archive is extracted into it.
                unzippedDirectory.Create();
                ZipFile.ExtractToDirectory(vendorPackagePath, unzippedDirectory.FullName);

                // The package is accepted only when content.xml sits at the top level of the
                // archive; a parsing error ends in the catch below.
                FileInfo contentInfo = new FileInfo(Path.Combine(unzippedDirectory.FullName, "content.xml"));
                if (!contentInfo.Exists)
                {
                    ClassTrace.TraceError("GetVendorPackageContent", "No content.xml found in {0}", unzippedDirectory.FullName);
                    return null;
                }

                return Content.DeserializeFromFile(Path.Combine(unzippedDirectory.FullName, "content.xml"));
            }
            catch (Exception ex)
            {
                ClassTrace.TraceError("GetVendorPackageContent", ex.Message);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(ex);

                return null;
            }
        }

        /// <summary>
        /// Replaces a stored package with the given one. An existing active package is first
        /// deactivated and then deleted. The extracted folder is zipped again under the package id,
        /// uploaded as a global vendor file, imported and then activated. Failures are not caught
        /// here.
        /// </summary>
        private bool UploadVendorPackage(LibManager libManager, DirectoryInfo tempDirectory, Content vendorContent,
            DirectoryInfo unzippedDirectory, VendorPackage packageInDb)
        {
            ClassTrace.Trace("UploadVendorPackage", string.Empty, string.Empty);

            if (packageInDb != null)
            {
                ClassTrace.Trace("Update existing vendor package for vendor " + vendorContent.VendorName);

                // The false argument deactivates the stored version before the delete call removes
                // it.
                if (packageInDb.State == VendorPackageState.Active)
                {
                    libManager.GetDcfFacade().ActivateVendorPackage(packageInDb.PackageId, packageInDb.Version, false);
                }

                libManager.GetDcfFacade().DeleteVendorPackage(packageInDb.PackageId, packageInDb.Version);
            }
            else
            {
                ClassTrace.Trace("Upload new vendor package for vendor " + vendorContent.VendorName);
            }

            // Zip vendor package temporarliy to temp dir
            FileInfo vendorPackage = new FileInfo(Path.Combine(tempDirectory.FullName, string.Format("{0}.zip", vendorContent.PackageId)));
            // CreateFromDirectory fails if the target file exists, so a leftover zip with the same
            // package id is deleted first.
            if (vendorPackage.Exists)
            {
                vendorPackage.Delete();
            }

            // The uploaded archive is rebuilt from the extracted folder rather than copied from
            // the original file, and it is named after the package id in the temp folder.
            ZipFile.CreateFromDirectory(unzippedDirectory.FullName, vendorPackage.FullName);

            //Upload vendor package to CDS
            FileListEntry vendorPackageFile = libManager.GetFilesFacade().AddIpPbxFile(
                vendorPackage.Name, SWConfigDataClientLib.Proxies.Files.FileScope.Global, PreDefinedFileCategory.Vendor, 0,
                false, false, "Builder package", false, false, "", vendorPackage.FullName, true, true);
            // Activate vendor package
            libManager.GetDcfFacade().ImportVendorPackageFile(vendorPackageFile.FileID);
            // Activation uses the id and version read from content.xml; true activates them.
            libManager.GetDcfFacade().ActivateVendorPackage(vendorContent.PackageId, vendorContent.Version, true);

            return true;
        }

        #endregion

        #region Database

        /// <summary>
        /// Shortcut that discards the integer schema version.
        /// </summary>
        public void GetDatabaseSchema(out bool databaseExists, out bool databaseIsUpToDate, out SDBConnection.ConnectionType databaseType)
        {
            Int32 FoundSchemaVersion;
            GetDatabaseSchema(out databaseExists, out databaseIsUpToDate, out databaseType, out FoundSchemaVersion);
        }

        // Gets the database schema
        public void GetDatabaseSchema(out bool databaseExists, out bool databaseIsUpToDate, out SDBConnection.ConnectionType databaseType, out Int32 FoundSchemaVersion)
        {
            ClassTrace.TraceInfo("()");

            // All outputs are preset so that the caught-error path below leaves a defined state:
            // type Undefined and version 0.
            databaseExists = false;
            FoundSchemaVersion = 0;
            databaseType = SDBConnection.ConnectionType.Undefined;
            try
            {
                ClassTrace.TraceInfo("Checking for Database....");
                // Existence is tested through the admin connection.
                databaseExists = m_CDSDBConnectionAdmin.Exist;
                ClassTrace.TraceVerbose("Done");

                if (databaseExists)
                {
                    // Maybe it is an update of an CDS Database
                    ClassTrace.TraceInfo("Checking for Schema....");
                    // The database type selects which dacpac next to this assembly is the expected
                    // schema; IpPbx and Reporting each map to their own package file.
                    databaseType = m_CDSDBConnectionAdmin.GetDatabaseType();
                    Int32 SchemaVersion = m_CDSDBConnectionAdmin.SchemaVersion;

                    // The dacpacs are looked up in the folder of this assembly, not in the working
                    // directory.
                    FileInfo f = new FileInfo(GetType().Assembly.Location);
                    string dbFileName = f.DirectoryName;
                    if (databaseType == SDBConnection.ConnectionType.IpPbx)
                    {
                        dbFileName = Path.Combine(dbFileName, "IpPbx.Database.dacpac");
                    }
                    else if (databaseType == SDBConnection.ConnectionType.Reporting)
                    {
                        dbFileName = Path.Combine(dbFileName, "IpPbx.Sdc.Reporting.Database.dacpac");
                    }

                    string sDescription;
                    // The version of the bundled dacpac is written to the config file as the
                    // expected version, whether or not the database matches it.
                    var expectedSchemaVersion = GetVersion(dbFileName, out sDescription);
                    ConfigFile.WriteExpectedDatabaseVersion(expectedSchemaVersion);

                    Version databaseSchemaVersion = m_CDSDBConnectionAdmin.GetCurrentDacPackVersion();

                    // Up to date means the dacpac version recorded in the database is exactly
                    // equal to the bundled one, so a database newer than the package also counts
                    // as not up to date.
                    databaseIsUpToDate = expectedSchemaVersion.Equals(databaseSchemaVersion);
                    // FoundSchemaVersion is the separate integer schema version stored in the
                    // database; it is reported alongside the dacpac version.
                    FoundSchemaVersion = SchemaVersion;

                    ClassTrace.TraceInfo("GetDatabaseSchema", string.Format("Found Schema {0} {1} Schema {2}", databaseType, databaseSchemaVersion, FoundSchemaVersion));
                }
                else
                {
                    // A missing database is never up to date.
                    databaseIsUpToDate = false;
                }
            }
            catch (SBaseException exc)
            {
                // No Schema? Connection Failure? etc
                databaseType = SDBConnection.ConnectionType.Undefined;
                // Library exceptions end here and are reported through the outputs instead of
                // being thrown; databaseExists keeps whatever was found before the failure.
                databaseIsUpToDate = false;
                ClassTrace.TraceError("GetDatabaseSchema", exc.Message);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
            }
            catch (Exception exc)
            {
                // Any other exception is traced and rethrown to the caller.
                ClassTrace.TraceError("GetDatabaseSchema", exc.Message);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Creates or rebuilds the main database. An existing database is only touched when
        /// overrideWhenExits is set, and createSchemaOnly needs the database to exist already.
        /// After deploying the bundled dacpac it records the schema version, enables snapshot
        /// isolation and seeds a federation flag. It then grants the production login, loads
        /// initial data, adds the current Windows user as administrator, stores the connection
        /// string, removes change triggers and sets default options, reporting progress against a
        /// total of 8.
        /// </summary>
        public void CreateDatabase(bool overrideWhenExits, bool createAndRename, bool createSchemaOnly)
        {
            ClassTrace.Trace("CreateDatabase", "{0},{1},{2}", overrideWhenExits, createAndRename, createSchemaOnly);

            try
            {
                // Step counter for onProgress. The calls report 0 through 7 against 8, and the
                // else branch below increments without reporting so that later steps keep their
                // numbers.
                int total = 8;
                int curr = 0;

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.InstallDatabaseChecking, curr++, total);

                DatabaseManager.DatabaseManager DBManager = new DatabaseManager.DatabaseManager();

                ClassTrace.TraceInfo("Checking existing Database....");
                // Existence is checked once and decides between creating and overriding; it is not
                // read again after createNewDatabase.
                bool createNewDatabase = !m_CDSDBConnectionAdmin.Exist;
                ClassTrace.TraceVerbose("done");

                // An existing database without permission to override stops the method before
                // anything is changed.
                if (!createNewDatabase && !overrideWhenExits)
                    throw new SConfigException("Database already exists.");

                // Schema-only mode needs an existing database to deploy into.
                if (createNewDatabase && createSchemaOnly)
                    throw new SConfigException("Database does not exists.");

                // Reached when the database is new or overriding is allowed. The non-short-circuit
                // | gives the same result as || here, since both operands are plain bools.
                if (createNewDatabase | overrideWhenExits)
                {
                    onProgress(SStringResources.InstallDatabase,
                               SStringResources.InstallDatabaseSchemaCreating, curr++, total);

                    // Create New Database
                    if (createNewDatabase)
                    {
                        ClassTrace.Trace("Creating Database...");
                        DBManager.createNewDatabase(m_CDSDBConnectionAdmin.ConnectionString(false, true),
                                                    m_CDSDBConnectionAdmin.DBName);
                    }

                    // QUOTED_IDENTIFIER is switched on before the dacpac deploy whenever the
                    // database exists at this point, including one created just above.
                    if (AdminCDSConnection.Exist)
                    {
                        ClassTrace.Trace("SetDatabaseOption: QUOTED_IDENTIFIER ON");
                        AdminCDSConnection.SetDatabaseOption("QUOTED_IDENTIFIER", true);
                    }

                    // Create Database Schema
                    ClassTrace.Trace("Creating Database Schema....");
                    FileInfo f = new FileInfo(GetType().Assembly.Location);
                    // The dacpac must sit in the same folder as this assembly.
                    var backenddacpac = f.DirectoryName + "\\IpPbx.Database.dacpac";
                    ClassTrace.Trace("CreateDatabase", SDBConnection.ForTracing(m_CDSDBConnectionAdmin.ConnectionString(false, true)));
                    // Deployed through the admin connection into the database named by the
                    // production connection; the constructors require both names to be equal.
                    DBManager.DeployDacPackage(m_CDSDBConnectionAdmin.ConnectionString(false, true), backenddacpac, this.m_CDSDBConnection.DBName, null, false);

                    //set schemaVersion
                    var dataAdapter = new PlatformDataAdatper(m_CDSDBConnectionAdmin.ConnectionString(false));

                    string dbdescription;
                    // The version stored in the database is read from the deployed dacpac itself,
                    // so it matches the package just deployed, and the config file is told to
                    // expect the same value.
                    var schemaVersion = GetVersion(backenddacpac, out dbdescription);
                    dataAdapter.SetSchemaVersion(schemaVersion);
                    ConfigFile.WriteExpectedDatabaseVersion(schemaVersion);

                    // Failures here are only traced, so creation continues even if the option
                    // cannot be set.
                    EnableCommittedSnapshot();

                    // Seeds CDS/Federation/SyncDisplayName with 1 on every create or override.
                    new DMGlobalConfig(m_CDSDBConnectionAdmin.ConnectionString(false, false))
                         .WriteGlobalConfigItem("CDS", "Federation", "SyncDisplayName", 1);

                    ClassTrace.TraceVerbose("done");
                }
                else
                {
                    curr++;
                }

                onProgress(SStringResources.InstallDatabase, SStringResources.InstallDatabasePermissionsGranting,
                           curr++, total);
                // Runs before InitData and WriteConnectionString. It may generate the production
                // password, which WriteConnectionString later tests and writes to the registry.
                CheckDBSecurity();

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.InstallDatabaseSchemaInitializing, curr++, total);
                DBManager.InitData(m_CDSDBConnectionAdmin.ConnectionString(false));
                ClassTrace.TraceVerbose("done");

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.InstallDatabasePermissionsGranting, curr++, total);
                // Security helper on the admin connection; the false argument below marks the
                // value as an account name rather than a SID string, as in the Grant helpers
                // further down.
                Security security = new Security(m_CDSDBConnectionAdmin.ConnectionString(false));
                ClassTrace.TraceInfo("Initialize CDS Security....");

                ClassTrace.TraceInfo(string.Format("Assigning User: {0} to role IpPbxAdministrator....", m_CurrentUser.Name));
                // The installing Windows user is added by name with the default admin profile, so
                // the account that ran setup can administer the new database.
                security.addAdminWindowsUser(m_CurrentUser.Name, false,
                                                            DefaultAdminProfile);

                ClassTrace.TraceVerbose("done");

                onProgress(SStringResources.InstallDatabase, SStringResources.InstallDatabaseSaveConfiguration,
                           curr++, total);
                // Tests the production connection and writes it to the registry; a failed first
                // test costs a 50-second wait before the single retry.
                WriteConnectionString();

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.SetupConfigurationDataTriggerInitializing, curr++, total);
                // Calls InitChangeManagement, which deletes the change-management triggers through
                // the admin connection, as the last data step.
                InitChangeManagement(m_CDSDBConnectionAdmin);

                ClassTrace.TraceInfo("Database was created successfully");

                // Final progress call with no subcategory, reporting 7 of 8.
                onProgress(SStringResources.InstallDatabase, SStringResources.None, curr++, total);

                // Errors while setting the options are only traced.
                SetDefaultDBOptions();

                // Only a schema-only override that is not a create-and-rename run derives the mail
                // mode from existing email settings, passing new Version(12, 20) as the version
                // argument.
                if (overrideWhenExits && createSchemaOnly && !createAndRename)
                {
                    UpdateDacFx.SetMailModeBasedOnExistingEmailConfig(m_CDSDBConnectionAdmin, new Version(12, 20));
                }
            }
            catch (Exception ex)
            {
                // The innermost exception is traced and the original exception is rethrown with
                // its stack intact.
                TraceException(ex, "CreateDatabase");
                throw;
            }
        }

        /// <summary>
        /// Creates the CDS OLTP Reporting Database from Script
        /// </summary>
        /// <param name="OverrideWhenExits"></param>
        /// <param name="createSchemaOnly"></param>
        public void CreateReportingDatabase(bool OverrideWhenExits, bool createSchemaOnly)
        {
            ClassTrace.TraceInfo("CreateReportingDatabase", "{0},{1}", OverrideWhenExits, createSchemaOnly);

            try
            {
                // Progress values run from 0 to 3 against a total of 5.
                var total = 5;
                var curr = 0;

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.InstallDatabaseChecking, curr++, total);

                ClassTrace.TraceInfo("Checking existing Database....");
                var databaseMissing = !m_CDSDBConnectionAdmin.Exist;
                ClassTrace.TraceVerbose("done");

                // Same rules as CreateDatabase: an existing database needs OverrideWhenExits, and
                // createSchemaOnly needs an existing one.
                if (!databaseMissing && !OverrideWhenExits)
                    throw new SConfigException("Database already exists.");

                if (createSchemaOnly && databaseMissing)
                    throw new SConfigException("Database does not exist.");

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.InstallDatabaseSchemaCreating, curr++, total);

                // No createNewDatabase call is made here; the dacpac deployment is the only
                // creation step.
                ClassTrace.TraceInfo("Creating new Database....");
                DatabaseManager.DatabaseManager databaseManager = new DatabaseManager.DatabaseManager();

                FileInfo f = new FileInfo(GetType().Assembly.Location);
                var backenddacpac = f.DirectoryName + "\\IpPbx.SDC.Reporting.Database.dacpac";
                databaseManager.DeployDacPackage(m_CDSDBConnectionAdmin.ConnectionString(false, true), backenddacpac,
                                                 this.m_CDSDBConnection.DBName, null, false);

                //set schemaVersion
                var dataAdapter = new PlatformDataAdatper(m_CDSDBConnectionAdmin.ConnectionString(false));
                string dbdescription;
                var schemaVersion = GetVersion(backenddacpac, out dbdescription);
                // Records the reporting dacpac version in the database but, unlike CreateDatabase,
                // does not write an expected version to the config file.
                dataAdapter.SetSchemaVersion(schemaVersion);


                ClassTrace.TraceVerbose("done");

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.InstallDatabasePermissionsGranting, curr++, total);
                CheckDBSecurity();

                ClassTrace.TraceVerbose("done");

                onProgress(SStringResources.InstallDatabase,
                           SStringResources.InstallDatabaseSaveConfiguration, curr++, total);
                // The Reporting branch of WriteConnectionString does not call CheckDBSecurity, so
                // the grant made just above is the only one for this database.
                WriteConnectionString(m_CDSDBConnection, SDBConnection.ConnectionType.Reporting);

                ClassTrace.TraceInfo("Database was created successfully");
            }
            catch (Exception ex)
            {
                TraceException(ex, "CreateReportingDatabase");
                throw;
            }
        }

        /// <summary>
        /// Update the Schema, if needed
        /// </summary>
        public void UpdateFromOlderVersion(bool force = false)
        {
            try
            {
                ClassTrace.Trace("UpdateFromOlderVersion", "()");

                // Brings an existing or new database to the bundled schema. The order matters:
                // replication is checked first because it throws with instructions, a missing
                // database is created, and the collation check must pass. Only then does the DacFx
                // update run, followed by snapshot isolation, default options and storing the
                // connection string.
                var databaseManager = new DatabaseManager.DatabaseManager();
                var schemaVersion = this.m_CDSDBConnectionAdmin.SchemaVersion;

                // Throws with a ready command line when the database takes part in merge
                // replication, so nothing is changed in that case.
                this.CheckDBReplicationForUpdate();

                // reset report
                m_report = new UpdateReport();

                // A missing database is created empty so that the DacFx update below can build its
                // schema.
                if (!m_CDSDBConnectionAdmin.Exist)
                {
                    ClassTrace.Trace("Creating Database...");
                    databaseManager.createNewDatabase(this.m_CDSDBConnectionAdmin.ConnectionString(false, true), this.m_CDSDBConnectionAdmin.DBName);
                }

                string message;
                // Columns whose collation differs from the database default block the update; the
                // column list built by the check is not passed into the exception.
                if (!IsDatabaseUpdateSw11Possible(out message))
                {
                    ClassTrace.TraceError("UpdateFromOlderVersion", "Database update is not possible due to inconsistencies. Please update to a previous VelvodexWare version first!", new object[0]);
                    throw new UserDbException(UserDbException.Err.UpdatePosible, "Database update is not possible due to inconsistencies. Please update to a previous VelvodexWare version first!");
                }

                // NEW Style DacFx
                var updateDacFx = new UpdateDacFx(this.m_CDSDBConnectionAdmin, this.m_report);
                // force is passed on to the DacFx update; restoreDatabase always sets it.
                updateDacFx.UpdateSchemaAndData(ClassTrace, force);

                EnableCommittedSnapshot();

                SetDefaultDBOptions();

                // Writing calls CheckDBSecurity first, so the production login is granted again
                // after the schema change.
                WriteConnectionString();

                // Only reached when every step above succeeded.
                m_report.AddMessage(ReportEntryType.Info, "Update database done.");
            }
            catch (Exception ex)
            {
                TraceException(ex, "UpdateFromOlderVersion");
                throw;
            }
        }

        /// <summary>
        /// Returns false with a list of offending columns when any varchar or nvarchar column of a
        /// user table, other than FederatedId and EventId, has a collation different from the
        /// database's own. Any error returns false with the exception text as the message, so the
        /// method never throws.
        /// </summary>
        public bool IsDatabaseUpdateSw11Possible(out string message)
        {
            message = string.Empty;

            ClassTrace.Trace("IsDatabaseUpdateSW11Possible", "()", new object[0]);

            var collation = string.Empty;

            SqlConnection conn = new SqlConnection(m_CDSDBConnectionAdmin.ConnectionString(false));
            try
            {
                conn.Open();

                try
                {
                    // Get collation of the database
                    var cmd = new SqlCommand("SELECT collation_name FROM sys.databases WHERE database_id = DB_ID()", conn);

                    var reader = cmd.ExecuteReader();

                    // The query returns one row for the current database; if several rows came
                    // back, the last one read would win.
                    while (reader.Read())
                    {
                        collation = reader.GetValue(0).ToString();
                    }
                    reader.Close();

                    if (string.IsNullOrEmpty(collation))
                    {
                        message = string.Format("Cannot get default collation from database '{0}'", m_CDSDBConnectionAdmin.DBName);
                    }

                    // Determine affected columns
                    var columnsCommand = new SqlCommand("SELECT t.Name [Table], c.Name [Columnn], ty.name [Type] FROM sys.columns c INNER JOIN sys.tables t ON c.object_id = t.object_id INNER JOIN sys.types ty ON c.system_type_id = ty.system_type_id WHERE t.is_ms_shipped = 0 AND c.collation_name <> @DatabaseCollation AND (ty.name = 'varchar' or ty.name = 'nvarchar') and c.name <> 'FederatedId' and c.name <> 'EventId'", conn);
                    // The collation is passed as a parameter and compared by SQL Server, so it is
                    // never placed in the query text.
                    var collationCheckParameter = new SqlParameter("@DatabaseCollation", SqlDbType.VarChar, 100) { Value = collation };
                    columnsCommand.Parameters.Add(collationCheckParameter);

                    var updatePossible = true;

                    reader = columnsCommand.ExecuteReader();

                    StringBuilder builder = new StringBuilder();
                    // HasRows alone decides the result, so even one differing column makes the
                    // update impossible. Each column is listed on its own tab-indented
                    // Table.Column line.
                    if (reader.HasRows)
                    {
                        builder.AppendLine("Update not possible because of wrong collation in these columns:");
                        updatePossible = false;
                    }

                    while (reader.Read())
                    {
                        var tableName = reader.GetValue(0).ToString();
                        var columnName = reader.GetValue(1).ToString();
                        builder.AppendLine(string.Format("\t{0}.{1}", tableName, columnName));
                    }
                    reader.Close();

                    message = builder.ToString();

                    return updatePossible;
                }
                catch (Exception e)
                {
                    message = e.Message;
                    return false;
                }
                finally
                {
                    // The inner finally closes the connection on every path once it is open; the
                    // outer catch handles a failure to open it.
                    conn.Close();
                    conn.Dispose();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Turns on READ_COMMITTED_SNAPSHOT if it is off. SQL Server can refuse this change while
        /// other connections use the database. Errors are traced and swallowed, so callers continue
        /// with the previous setting.
        /// </summary>
        void EnableCommittedSnapshot()
        {
            try
            {
                bool snapshotOn = m_CDSDBConnectionAdmin.IsReadCommittedSnapshotOn();

                ClassTrace.TraceInfo("EnableCommittedSnapshot", "DbOption READ_COMMITTED_SNAPSHOT={0}", snapshotOn);

                if (!snapshotOn)
                {
                    m_CDSDBConnectionAdmin.SetDatabaseOption("READ_COMMITTED_SNAPSHOT", true);
                    ClassTrace.TraceInfo("EnableCommittedSnapshot", "DbOption READ_COMMITTED_SNAPSHOT enabled");
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("EnableCommittedSnapshot", "Reading or setting option READ_COMMITTED_SNAPSHOT failed: {0}",
                    e.Message);
            }
        }

        /// <summary>
        /// Deletes the change-management triggers of the given database through DMChangeManagement.
        /// Library exceptions are traced with their summary and other exceptions with their
        /// message; both are rethrown.
        /// </summary>
        private void InitChangeManagement(SDBConnection connection)
        {
            try
            {
                ClassTrace.TraceInfo("InitChangeManagement", "({0}:{1}", connection.DBInstance, connection.DBName);

                new DMChangeManagement(connection.ConnectionString(false)).deleteTriggers();
            }
            catch (SBaseException exc)
            {
                ClassTrace.TraceError("InitChangeManagement", exc.MessageSummary);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
                throw exc;
            }
            catch (Exception exc)
            {
                ClassTrace.TraceError("InitChangeManagement", exc.Message);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Same operation as InitChangeManagement on the given connection: it deletes the
        /// change-management triggers and rethrows any failure after tracing it.
        /// </summary>
        private void ResetChangeManagement(SDBConnection connection)
        {
            try
            {
                ClassTrace.TraceInfo("InitChangeManagement", "({0}:{1}", connection.DBInstance, connection.DBName);

                new DMChangeManagement(connection.ConnectionString(false)).deleteTriggers();
            }
            catch (SBaseException exc)
            {
                ClassTrace.TraceError("InitChangeManagement", exc.MessageSummary);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
                throw exc;
            }
            catch (Exception exc)
            {
                ClassTrace.TraceError("InitChangeManagement", exc.Message);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Backs up the named database to the given file through the admin connection; errors
        /// propagate unchanged.
        /// </summary>
        public void backupDatabase(string strDatabaseName, string strFilename)
        {
            ClassTrace.TraceInfo("backupDatabase", "({0},{1}", strDatabaseName, strFilename);

            DatabaseManager.DatabaseManager DBManager = new DatabaseManager.DatabaseManager();
            DBManager.backupDataBase(m_CDSDBConnectionAdmin.ConnectionString(false, true), strDatabaseName,
                                     strFilename);
        }

        /// <summary>
        /// Replaces the configuration database with a backup. The service is stopped first, the
        /// production connection is pointed at the restored name, and the backup is restored.
        /// Logins are then fixed with revoke-first grants, the IpPbx database type is required, and
        /// a forced schema update runs. Finally the current user is added as admin again, default
        /// options are set and the connection is stored.
        /// </summary>
        public void restoreDatabase(string strDatabaseName, string strFilename, bool SetDBPassword)
        {
            ClassTrace.TraceInfo("restoreDatabase", "({0},{1},{2}", strDatabaseName, strFilename, SetDBPassword);

            m_report = new UpdateReport();

            // stop CDS service
            m_CDSManager.StopService();

            // Only the production connection gets the new name; the restore itself goes through
            // the admin connection with strDatabaseName passed explicitly.
            m_CDSDBConnection.DBName = strDatabaseName;

            DatabaseManager.DatabaseManager DBManager = new DatabaseManager.DatabaseManager();
            DBManager.restoreDataBase(m_CDSDBConnectionAdmin.ConnectionString(false, true), strDatabaseName, strFilename);
            // Now we check the DB Account if with a different Password
            // Note the user should have the same name as before
            // else use -WRITECONFIG and the -DB_* Parameter of 
            // IpPbx.CDS2Update.exe

            CheckDBSecurity(SetDBPassword, true);

            // A backup of another database type, such as reporting, is rejected only after the
            // restore has already run.
            if (m_CDSDBConnectionAdmin.GetDatabaseType() != SDBConnection.ConnectionType.IpPbx)
                throw new SConfigException("Database is not from type: " + SDBConnection.ConnectionType.IpPbx);

            // Database needs an Update
            UpdateFromOlderVersion(force: true);
            // Create the new Account with less Rights
            Security s = new Security(m_CDSDBConnectionAdmin.ConnectionString(false));
            s.addAdminWindowsUser(m_CurrentUser.Name, false, DefaultAdminProfile);
            ClassTrace.TraceInfo("done");

            SetDefaultDBOptions();

            // Tests and stores the production connection with the restored database name; a second
            // CheckDBSecurity, without revoke, runs inside.
            WriteConnectionString();
        }

        /// <summary>
        /// Runs an arbitrary SQL script through the admin connection; errors propagate.
        /// </summary>
        public void ExecuteScript(string Script)
        {
            DatabaseManager.DatabaseManager DBManager = new DatabaseManager.DatabaseManager();

            ClassTrace.TraceInfo("Executing Script....");
            DBManager.executeSQLScript(m_CDSDBConnectionAdmin.ConnectionString(false), Script);
            ClassTrace.TraceVerbose("done");
        }

        #endregion

        #region Registry

        /// <summary>
        /// Stores the production connection as the IpPbx connection, granting its login first.
        /// </summary>
        public void WriteConnectionString()
        {
            WriteConnectionString(m_CDSDBConnection, SDBConnection.ConnectionType.IpPbx, true);
        }

        public void WriteConnectionString(SDBConnection connection, SDBConnection.ConnectionType connectionType)
        {
            WriteConnectionString(connection, connectionType, true);
        }

        /// <summary>
        /// Tests a connection and stores it in the registry under key. Integrated security is
        /// refused outright. The stored value is read only to trace whether it changes, and a read
        /// failure just means there is no old value. For IpPbx the login is granted first when
        /// SetDBPassword is set. For both IpPbx and Reporting a failed test waits 50 seconds and
        /// tests once more before throwing. Other connection types are neither tested nor written.
        /// </summary>
        public void WriteConnectionString(SDBConnection connection, SDBConnection.ConnectionType connectionType, bool SetDBPassword)
        {
            ClassTrace.TraceInfo("WriteConnectionString", "Initialize Database Security....");

            // Checked before anything is read or written, so a connection using Windows
            // authentication is never stored.
            if (connection.IntegratedSecurity)
                throw new SArgumentException("ProductionConnection cannot use intergrated Security");

            SDBConnection currentConnection = null;
            try
            {
                // Read only for the trace lines below; the comparison has no effect on what is
                // written.
                currentConnection = SDBConnection.FromRegistry(key, connectionType);
            }
            catch (Exception exc)
            {
                ClassTrace.TraceWarning("WriteConnectionString", "Cannot read connection from registry: {0}", exc.Message);
            }

            if (currentConnection != null)
            {
                if (!currentConnection.Equals(connection))
                {
                    ClassTrace.Trace("WriteConnectionString", "{0}: Connection Changed", connectionType.ToString());
                    ClassTrace.Trace("WriteConnectionString", "Old Connection: {0}", currentConnection.ToString());
                    ClassTrace.Trace("WriteConnectionString", "New Connection: {0}", connection.ToString());
                }
                else
                {
                    ClassTrace.Trace("WriteConnectionString", "{0}: Connection Unchanged", connectionType.ToString());
                    ClassTrace.Trace("WriteConnectionString", "Connection: {0}", connection.ToString());
                }
            }
            else
            {
                ClassTrace.Trace("WriteConnectionString", "{0}: No Old Connection Exists", connectionType.ToString());
                ClassTrace.Trace("WriteConnectionString", "New Connection: {0}", connection.ToString());
            }

            switch (connectionType)
            {
                case SDBConnection.ConnectionType.IpPbx:
                    if (SetDBPassword)
                    {
                        // May generate a password for the connection, which then becomes part of
                        // what is tested and written.
                        CheckDBSecurity();
                    }

                    string outPutString;
                    // A first failure costs a 50 000 ms pause before the single retry; a second
                    // failure throws with the test output, and nothing is written to the registry.
                    if (!connection.TestConnection(false, out outPutString))
                    {
                        // wait a little bit and try again
                        System.Threading.Thread.Sleep(50000);
                        if (!connection.TestConnection(false, out outPutString))
                        {
                            // now it's quite sure that the OLTP DB has an error.
                            throw new SConfigException(
                                "Cannot open restored database. Error was: " + outPutString);
                        }
                    }

                    // Written without a type argument, while the Reporting case passes its type
                    // explicitly.
                    connection.WriteToRegistry(key);
                    ClassTrace.TraceInfo("WriteConnectionString", "{0} DBConnection written to registry", connectionType);
                    break;
                case SDBConnection.ConnectionType.Reporting:
                    string reportingOutPutString;
                    if (!connection.TestConnection(false, out reportingOutPutString))
                    {
                        // wait a little bit and try again
                        System.Threading.Thread.Sleep(50000);
                        if (!connection.TestConnection(false, out reportingOutPutString))
                        {
                            // now it's quite sure that the OLTP DB has an error.
                            throw new SConfigException(
                                "Cannot open restored database. Error was: " + reportingOutPutString);
                        }
                    }

                    // Stored under the Reporting type, next to the IpPbx entry under the same key.
                    connection.WriteToRegistry(key, SDBConnection.ConnectionType.Reporting);
                    ClassTrace.TraceInfo("WriteConnectionString", "{0} DBConnection written to registry", connectionType);
                    break;
            }
        }

        #endregion

        #region UpdateDB

        /// <summary>
        /// Loads the dacpac into memory with read-only file access and returns its package version
        /// and description. Load errors propagate, for example for a missing file.
        /// </summary>
        internal static Version GetVersion(string filename, out string description)
        {
            // load the dac package from the template location
            var package = Microsoft.SqlServer.Dac.DacPackage.Load(filename, Microsoft.SqlServer.Dac.DacSchemaModelStorageType.Memory, FileAccess.Read);

            description = package.Description;
            return package.Version;
        }

        /// <summary>
        /// Deploys the bundled reporting dacpac only when its version differs from the one recorded
        /// in the database, then records the new version. Equal versions leave the database
        /// untouched apart from tracing. Library and other exceptions are traced and rethrown.
        /// </summary>
        public void UpdateReportDB()
        {
            try
            {
                ClassTrace.Trace("UpdateReportDB", "()");
                var databaseManager = new DatabaseManager.DatabaseManager();


                var f = new FileInfo(GetType().Assembly.Location);
                string dbFileName = f.DirectoryName + "\\IpPbx.Sdc.Reporting.Database.dacpac";
                
                string sDescription;
                var currentSchemaVersionFromDacPac = GetVersion(dbFileName, out sDescription);

                var databaseSchemaVersion = m_CDSDBConnectionAdmin.GetCurrentDacPackVersion();

                ClassTrace.Trace("UpdateReportDB", string.Format("oldVersion = {0}, newVersion = {1}",
                    databaseSchemaVersion, currentSchemaVersionFromDacPac));

                if (!currentSchemaVersionFromDacPac.Equals(databaseSchemaVersion))
                {
                    // Deploys through the admin connection into the production database name, as
                    // the create methods do.
                    databaseManager.DeployDacPackage(m_CDSDBConnectionAdmin.ConnectionString(false, true), dbFileName, this.m_CDSDBConnection.DBName, null, false);

                    //set schemaVersion
                    var platformDataAdapter = new PlatformDataAdatper(m_CDSDBConnectionAdmin.ConnectionString(false));
                    // Recorded only after a successful deploy, so a failed deploy leaves the old
                    // version recorded and the next run tries again.
                    platformDataAdapter.SetSchemaVersion(currentSchemaVersionFromDacPac);
                }

                ClassTrace.TraceVerbose("done");
            }
            catch (SBaseException exc)
            {
                ClassTrace.TraceError("UpdateReportDB", exc.MessageSummary);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
                throw exc;
            }
            catch (Exception exc)
            {
                ClassTrace.TraceError("UpdateReportDB", exc.Message);
                if (ClassTrace.TraceSwitch.TraceInfo)
                    ClassTrace.TraceException(exc);
                throw exc;
            }
        }

        #endregion

        #region Triggers, Logs & Security

        /// <summary>
        /// Public entry that deletes the change-management triggers through the admin connection.
        /// </summary>
        public void ReinitChangeManagement()
        {
            ClassTrace.TraceInfo("ReinitChangeManagement....");
            InitChangeManagement(m_CDSDBConnectionAdmin);
            ClassTrace.TraceVerbose("done");
        }

        public void ResetChangeManagement()
        {
            ClassTrace.TraceInfo("RemoveChangeManagement....");
            ResetChangeManagement(m_CDSDBConnectionAdmin);
            ClassTrace.TraceVerbose("done");
        }

        /// <summary>
        /// These four helpers use the production connection, so they need a working production
        /// login, unlike the create and update steps that use the admin connection. A name is
        /// passed with false and a SID string with true, telling the security layer which form it
        /// receives.
        /// </summary>
        public void GrantAdminAccessToWindowsUser(IIdentity identity, string AdminProfileName)
        {
            Security s = new Security(m_CDSDBConnection.ConnectionString(false));
            s.addAdminWindowsUser(identity.Name, false, AdminProfileName);
        }

        public void GrantAdminAccessToWindowsUser(SecurityIdentifier sid, string AdminProfileName)
        {
            Security s = new Security(m_CDSDBConnection.ConnectionString(false));
            s.addAdminWindowsUser(sid.ToString(), true, AdminProfileName);
        }

        public void RevokeAdminAccessFromWindowsUser(SecurityIdentifier sid)
        {
            Security s = new Security(m_CDSDBConnection.ConnectionString(false));
            s.removeAdminWindowsUser(sid.ToString(), true);
        }

        public void RevokeAdminAccessFromWindowsUser(IIdentity windowsIdentity)
        {
            Security s = new Security(m_CDSDBConnection.ConnectionString(false));
            s.removeAdminWindowsUser(windowsIdentity.Name, false);
        }

        /// <summary>
        /// Checks/Set the CDS Database Security
        /// </summary>
        public void CheckDBSecurity()
        {
            CheckDBSecurity(true, false);
        }

        /// <summary>
        /// Makes sure the production login exists and has database access. If the connection has a
        /// password and HasProductionAccess succeeds, nothing is done. Otherwise, with SetPassword,
        /// a missing password is generated with 10 characters and the login is created, a failed
        /// create being only traced. Access is then granted, revoking first when revokeBefore is
        /// set; if granting throws, CheckUserRoles runs instead.
        /// </summary>
        public void CheckDBSecurity(bool SetPassword, bool revokeBefore)
        {
            ClassTrace.TraceInfo("Check/Set DBSecurity...", "setPassword: {0}, revokeBefore:  {1}", SetPassword, revokeBefore);

            if (m_CDSDBConnection == null)
            {
                ClassTrace.TraceError("Check/Set DBSecurity...", "No connection");
                return;
            }

            // The early exit needs a known password and working production access; a null password
            // always goes through the grant path.
            if (m_CDSDBConnection.Password != null)
            {
                if (m_CDSDBConnection.HasProductionAccess())
                {
                    ClassTrace.TraceInfo("Check/Set DBSecurity...", "given production connection checked successfully.");
                    return;
                }
            }

            Security s = new Security(m_CDSDBConnectionAdmin.ConnectionString(false));
            if (SetPassword)
            {
                // The generated password is stored on the production connection object, so a later
                // WriteConnectionString stores the same value.
                if (m_CDSDBConnection.Password == null)
                {
                    m_CDSDBConnection.Password = SRandomPassword.Generate(10);
                }

                try
                {
                    // A failed login creation is only traced, and the grant below still runs.
                    m_CDSDBConnectionAdmin.CreateLogin(m_CDSDBConnection.UserName, m_CDSDBConnection.Password);
                }
                catch
                {
                    ClassTrace.TraceInfo("CreateLogin Failed");
                }
            }

            try
            {
                // revokeBefore removes existing grants before granting again; restoreDatabase
                // passes true.
                m_CDSDBConnectionAdmin.GrantAccess(m_CDSDBConnection.UserName, revokeBefore);
            }
            catch
            {
                // Failures of CheckUserRoles are not caught and reach the caller.
                m_CDSDBConnectionAdmin.CheckUserRoles(m_CDSDBConnection.UserName);
            }

            ClassTrace.TraceVerbose("done");
        }

        /// <summary>
        /// Creates a hidden SQL login with a fixed user name and a fresh 10-character password on
        /// every call, grants it maintenance rights and stores its connection in the registry. A
        /// failed login creation is ignored; a failed grant or registry write removes the stored
        /// value again.
        /// </summary>
        private void CreateMaintenanceAccess(bool revokeBefore)
        {
            ClassTrace.TraceInfo("CreateMaintenanceAccess", "");

            // Starts from the production connection string, so only the user name and password
            // differ.
            SDBConnection MaintenanceCDSDBConnection = new SDBConnection(m_CDSDBConnection.ConnectionString(false));

            MaintenanceCDSDBConnection.UserName = "IpPbxMaintenance";
            MaintenanceCDSDBConnection.Password = SRandomPassword.Generate(10);

            try
            {
                m_CDSDBConnectionAdmin.CreateLogin(MaintenanceCDSDBConnection.UserName, MaintenanceCDSDBConnection.Password);
            }
            catch
            {
                ClassTrace.TraceInfo("CreateLogin Failed");
            }

            try
            {
                m_CDSDBConnectionAdmin.GrantMaintenanceAccess(MaintenanceCDSDBConnection.UserName, revokeBefore);

                // write connectionstring to registry
                MaintenanceCDSDBConnection.WriteToRegistry("CDSMaintenanceAccessKey", "DBMaintenanceData");
                ClassTrace.TraceInfo("CreateMaintenanceAccess", "()");
            }
            catch
            {
                ClassTrace.TraceInfo("Granting Acces Failed");
                // A failed grant also deletes the stored maintenance value, so no connection is
                // left registered for a login without rights.
                RemoveMaintenanceAccess();
            }
        }

        /// <summary>
        /// Deletes the stored maintenance connection value from the options key under HKLM. A
        /// missing key or value ends in the catch and is only traced.
        /// </summary>
        public void RemoveMaintenanceAccess()
        {
            ClassTrace.TraceInfo("RemoveMaintenanceAccess", "()");

            try
            {
                string sCompanyName = SResourceManager.Localize(SStringResources.CompanyName);
                // The path contains the company name taken from localized resources.
                string key = "Software\\" + sCompanyName + "\\ConfigDataStore\\CurrentVersion\\Options";

                using Microsoft.Win32.RegistryKey regKey64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, true);

                regKey64.DeleteValue("DBMaintenanceData");
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("RemoveMaintenanceAccess", "Failed with: {0}", e.Message);
                if (ClassTrace.TraceSwitch.TraceVerbose)
                    ClassTrace.TraceException(e, true);
            }
        }

        [Obsolete("No longer required")]
        public void CheckAllUsersFoldersPermissions()
        {
            return;
        }

        #endregion

        #region StaticConfig

        /// <summary>
        /// These overloads choose between CheckStaticConfigurationCDS and
        /// CheckStaticConfigurationReport. ServerType.Express is used when no server type is given,
        /// and a connection type other than IpPbx or Reporting does nothing.
        /// </summary>
        public void CheckStaticConfiguration(ServerType serverType)
        {
            CheckStaticConfigurationCDS(serverType);
        }

        public void CheckStaticConfiguration()
        {
            CheckStaticConfigurationCDS(ServerType.Express);
        }

        public void CheckStaticConfiguration(SDBConnection.ConnectionType type)
        {
            if (type == SDBConnection.ConnectionType.IpPbx)
                CheckStaticConfigurationCDS(ServerType.Express);

            if (type == SDBConnection.ConnectionType.Reporting)
                CheckStaticConfigurationReport();
        }

        public void CheckStaticConfiguration(SDBConnection.ConnectionType type, ServerType serverType)
        {
            if (type == SDBConnection.ConnectionType.IpPbx)
                CheckStaticConfigurationCDS(serverType);

            if (type == SDBConnection.ConnectionType.Reporting)
                CheckStaticConfigurationReport();
        }

        /// <summary>
        /// Checks the feature list and the accounting items of a reporting database through the
        /// production connection; progress runs 0, 1, 2 of 2.
        /// </summary>
        private void CheckStaticConfigurationReport()
        {
            int current = 0;
            int total = 2;


            onProgress(SStringResources.SetupConfigurationData, SStringResources.SetupConfigurationDataFeatureList, current++,
                    total);
            DMFeatureProfiles FeatureProfileManager = new DMFeatureProfiles();

            FeatureProfileManager.CheckFeatureListConfiguration(new SDBConnection(m_CDSDBConnection.ConnectionString(false)));

            onProgress(SStringResources.SetupConfigurationData,
                       SStringResources.SetupConfigurationDataAccountingList, current++, total);
            DMReportLicensing m_Manager = new DMReportLicensing(m_CDSDBConnection);
            m_Manager.CheckAccountingItemListConfiguration();

            onProgress(SStringResources.SetupConfigurationData, SStringResources.SetupConfigurationDataAccountingList, current++, total);
        }

        /// <summary>
        /// Check all the static Configurations
        /// </summary>
        private void CheckStaticConfigurationCDS(ServerType serverType)
        {
            // Seeds or repairs what the main database needs in a fixed order: licensing ids,
            // feature list, roles, profiles, triggers, performance counters, location time zones
            // and the maintenance login. It goes on with default profile ids, server and HTTP
            // configuration, client skin, LDAP and provisioning settings, device reconnects,
            // two-factor flags and several migrations. Many steps write only when a value is
            // missing, so the method can run on every update. Exceptions a step does not handle
            // itself are traced and rethrown.
            try
            {
                ClassTrace.TraceInfo("CheckStaticConfigurationCDS", "CheckStaticConfigurationCDS");

                var globalConfigManager = new DMGlobalConfig(m_CDSDBConnection.ConnectionString(false));

                // The licensing ClientID is created once: Guid.Empty means missing, and an
                // existing id is kept.
                Guid clientID = (Guid)globalConfigManager.ReadGlobalConfigItem(AdLdsSection, "Licensing", "ClientID", Guid.Empty, false);
                if (clientID != Guid.Empty)
                {
                    ClassTrace.TraceInfo("CheckStaticConfigurationCDS", "ClientID exists: {0} ", clientID);
                }
                else
                {
                    // The new id is written at once, so the next run reads a non-empty value and
                    // keeps it.
                    clientID = Guid.NewGuid();
                    ClassTrace.TraceInfo("CheckStaticConfigurationCDS", "ClientID not exists - new ID to be written ID:{0}", clientID);

                    globalConfigManager.WriteGlobalConfigItem(AdLdsSection, "Licensing", "ClientID", clientID);
                }

                // ServerType is written only for Premium; other types leave any stored value
                // unchanged.
                if (serverType == ServerType.Premium)
                    globalConfigManager.WriteGlobalConfigItem(AdLdsSection, "Licensing", "ServerType", (int)serverType);

                int curr = 0;
                int total = 8;

                onProgress(SStringResources.SetupConfigurationData, SStringResources.SetupConfigurationDataFeatureList,
                           curr++, total);
                //////////////////////////////////////////
                // Feature profiles
                string filepath = Assembly.GetAssembly(GetType()).CodeBase;
                if (filepath.LastIndexOf('\\') >= 0)
                {
                    filepath = filepath.Substring(0, filepath.LastIndexOf('\\') + 1);
                }
                if (filepath.LastIndexOf('/') >= 0)
                {
                    filepath = filepath.Substring(0, filepath.LastIndexOf('/') + 1);
                }
                ClassTrace.TraceVerbose(string.Format("Filepath: {0}", filepath));

                // First check the complete FeatureList (array sort order)
                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "FeatureList");

                // Obsolete features are removed first, then every feature id not in the known
                // list, from both the feature list and all profiles, before the list itself is
                // checked.
                var featureProfileDataAdapter = new FeatureProfileDataAdapter(m_CDSDBConnection.ConnectionString(false));
                // remove obsolete features
                featureProfileDataAdapter.RemoveFeaturesFromListAndProfiles(FeatureListBase.ObsoleteUserFeatureIDs);

                // remove unknown features (MIG-1028)
                featureProfileDataAdapter.RemoveUnknownFeaturesFromListAndProfiles(FeatureListBase.AllFeatureIDs.Select(x => x.Key).ToList());

                DMFeatureProfiles FeatureProfileManager = new DMFeatureProfiles(m_CDSDBConnection.ConnectionString(false));
                FeatureProfileManager.CheckFeatureListConfiguration(new SDBConnection(m_CDSDBConnection.ConnectionString(false)));

                //////////////////////////////////////////
                // Roles
                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "Roles");
                onProgress(SStringResources.SetupConfigurationData,
                           SStringResources.SetupConfigurationDataStaticRoles, curr++, total);
                DMSecurity SecurityManager = new DMSecurity(m_CDSDBConnection.ConnectionString(false));
                SecurityManager.CheckStaticRoleConfiguration(
                    new SDBConnection(m_CDSDBConnection.ConnectionString(false)));

                //////////////////////////////////////////
                // Feature Profiles
                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "Feature Profiles");
                {
                    onProgress(SStringResources.SetupConfigurationData,
                               SStringResources.SetupConfigurationDataStaticRoles, curr++, total);
                    DefaultFeatureProfiles defaultProfiles = new DefaultFeatureProfiles();
                    // Read Default Profiles from XML
                    DataSetFeatureProfile profiles = new DataSetFeatureProfile();
                    // Express servers read the standard default feature profiles; every other
                    // server type reads the hosted variant.
                    if (serverType == ServerType.Express)
                    {
                        defaultProfiles.ReadXml(filepath + "\\DefaultFeatureProfiles.xml");
                    }
                    else
                    {
                        defaultProfiles.ReadXml(filepath + "\\DefaultFeatureProfilesHosted.xml");
                    }

                    // All stored profiles are loaded into the same data set that SetProfile then
                    // edits, so updateDataSet saves against the current database state.
                    FeatureProfileManager.fillDataSetAll(ref profiles, DMFeatureProfiles.SubtableNames.All);
                    foreach (DefaultFeatureProfiles.FeatureProfileRow profileRow in defaultProfiles.FeatureProfile)
                    {
                        // build list of features
                        List<Guid> FeatureListAsList = new List<Guid>();
                        foreach (DefaultFeatureProfiles.FeatureProfileEntryRow profileEntryRow in
                            profileRow.GetFeatureProfileEntryRows())
                        {
                            FeatureListAsList.Add(profileEntryRow.FeatureID);
                        }
                        // Descriptions are cut to 128 characters: a 200-character description
                        // keeps its first 128, and a 128-character one goes through the same
                        // Substring unchanged.
                        if (profileRow.Description.Length >= 128)
                            profileRow.Description = profileRow.Description.Substring(0, 128);

                        // SetProfile receives name, display name, description and the feature ids
                        // collected from the entry rows, in XML order.
                        FeatureProfileManager.SetProfile(ref profiles, profileRow.Name,
                                                                        profileRow.DisplayName,
                                                                        profileRow.Description, FeatureListAsList);
                    }

                    // Save all Feature Profilse - if neccessary
                    FeatureProfileManager.updateDataSet(profiles);
                }

                //////////////////////////////////////////
                // Trigger
                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "Trigger");
                onProgress(SStringResources.SetupConfigurationData,
                           SStringResources.SetupConfigurationDataTriggerInitializing, curr++, total);
                // Deletes the change-management triggers through the admin connection.
                InitChangeManagement(m_CDSDBConnectionAdmin);

                onProgress(SStringResources.SetupConfigurationData, SStringResources.None, curr++, total);

                //////////////////////////////////////////
                // Perf Counter
                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "PerformanceCounter CDS");
                // Each counter category is removed and set up again only when NeedsUpdate reports
                // that it must be.
                if (SPerformanceCounterManager.NeedsUpdate(SPerformanceCounterManager.PerformanceCounterCategory.CDS))
                {
                    SPerformanceCounterManager.Remove(SPerformanceCounterManager.PerformanceCounterCategory.CDS);
                    SPerformanceCounterManager.Setup(SPerformanceCounterManager.PerformanceCounterCategory.CDS);
                }

                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "PerformanceCounter Federation");
                if (SPerformanceCounterManager.NeedsUpdate(SPerformanceCounterManager.PerformanceCounterCategory.Federation))
                {
                    SPerformanceCounterManager.Remove(SPerformanceCounterManager.PerformanceCounterCategory.Federation);
                    SPerformanceCounterManager.Setup(SPerformanceCounterManager.PerformanceCounterCategory.Federation);
                }

                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "PerformanceCounter PresMgr");
                // The presence counters are set up on every run, unlike the two categories above.
                IpPbxCDSSharedServiceLib.Config.SPerformanceCounterManager.Setup(true);

                //////////////////////////////////////////
                // Admin Profiles
                ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "Adminstrative Profiles");
                onProgress(SStringResources.SetupConfigurationData, SStringResources.SetupConfigurationDataStaticRoles,
                           curr++, total);
                {
                    // Admin profiles follow the feature profile pattern: Express reads the
                    // standard XML, others the hosted one, and each row's API role names become
                    // its entry list.
                    DefaultAdminProfiles defaultProfiles = new DefaultAdminProfiles();
                    DataSetSecurity profiles = new DataSetSecurity();
                    // Read Default Profiles from XML
                    if (serverType == ServerType.Express)
                    {
                        defaultProfiles.ReadXml(filepath + "\\DefaultAdminProfiles.xml");
                    }
                    else
                    {
                        defaultProfiles.ReadXml(filepath + "\\DefaultAdminProfilesHosted.xml");
                    }

                    // Stored admin profiles are loaded before the XML rows are applied.
                    SecurityManager.fillDataSetWithAdminProfiles(ref profiles);
                    foreach (DefaultAdminProfiles.AdminProfileRow profileRow in defaultProfiles.AdminProfile)
                    {
                        // build list of features
                        List<string> FeatureListAsList = new List<string>();
                        foreach (DefaultAdminProfiles.AdminProfileEntryRow profileEntryRow in
                            profileRow.GetAdminProfileEntryRows())
                        {
                            FeatureListAsList.Add(profileEntryRow.APIRoleName);
                        }

                        // The numeric Type column is cast to AdminProfileClass, so the XML must
                        // use values defined by that enum.
                        SecurityManager.SetProfile(ref profiles, (AdminProfileClass)profileRow.Type, profileRow.Name,
                                                                  profileRow.DisplayName, profileRow.bHidden, profileRow.bSystem,
                                                                  profileRow.Description, profileRow.RequiredSecurityLevel,
                                                                  FeatureListAsList);
                    }

                    // Save all Admin Profiles - if neccessary
                    SecurityManager.updateAdminRows(profiles);

                    // Timezones
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "Location TimeZones");
                    DMLocation dmLocation = new DMLocation(m_CDSDBConnection.ConnectionString(false));
                    DataSetLocations dsLocation = new DataSetLocations();
                    // All locations are loaded and handed straight back to updateDataSet, which
                    // reports through bSave whether anything was saved.
                    dmLocation.fillDataSet(ref dsLocation, new OrderBy[] { }, DMLocation.SubtableNames.All);
                    bool bSave;
                    dmLocation.updateDataSet(dsLocation, out bSave);

                    // Default local admin adp account
                    // create a hidden local(sql) admin account
                    onProgress(SStringResources.SetupConfigurationData, SStringResources.SetupConfigurationDataStaticRoles,
                               curr++, total);
                    // Creates the maintenance login again, with a new password and revoke-first
                    // grants, on every run.
                    CreateMaintenanceAccess(true);

                    onProgress(SStringResources.SetupConfigurationData, SStringResources.SetupConfigurationDataStaticRoles,
                               curr++, total);

                    // Default Profile IDs
                    Int32 DefaultFeatureProfileID;
                    Int32 DefaultEmptyFeatureProfileID;
                    // The three ids are not used further here; GetDefaultProfileIds is called for
                    // its side effect of repairing and storing the default profile ids in global
                    // configuration.
                    Int32 DefaultAdminProfileID;

                    // Set Profile IDs
                    GetDefaultProfileIds(out DefaultFeatureProfileID, out DefaultEmptyFeatureProfileID, out DefaultAdminProfileID);


                    onProgress(SStringResources.SetupConfigurationData,
                               SStringResources.SetupConfigurationDataStaticRoles, curr++, total);
                    onProgress(SStringResources.SetupConfigurationData,
                                SStringResources.SetupConfigurationAdminExSignalRConfig, curr++, total);

                    PlatformDataAdatper platformDataAdapter = new PlatformDataAdatper(m_CDSDBConnection.ConnectionString(false));
                    // A server configuration for the IpPbxServer profile is created only when none
                    // exists, with IP-based naming, the self-signed certificate mode and empty
                    // names; an existing one is left unchanged.
                    var beldanixConfiguration = platformDataAdapter.GetBeldanixConfiguration(IpPbxSrvProfile);
                    if (beldanixConfiguration == null)
                    {
                        BeldanixConfiguration serverConfig = new BeldanixConfiguration()
                        {
                            ServerName = string.Empty,
                            ServerNameMode = BeldanixServerNameMode.Ip,
                            TlsCertificateMode = BeldanixCertificateMode.SelfSigned,
                            PublicIpAddress = string.Empty,
                            LetsEncryptEmail = string.Empty
                        };

                        // The change callback is empty, so creating this entry is not logged.
                        platformDataAdapter.PutBeldanixConfiguration(serverConfig, changeInfo => { });
                    }

                    // Binds the HTTP URLs and TLS certificates; its result is ignored, and
                    // failures are only traced inside it.
                    ConfigureHttp();

                    // set MS Teams skins
                    string msTeamsSkinName = (string)globalConfigManager.ReadGlobalConfigItem("Client", "UI", "DefaultSkinMsTeams", string.Empty, false);
                    // The default client skin for Teams is set when missing and renamed from the
                    // two older file names; any other value stays as configured.
                    var companyName = SResourceManager.Localize(SStringResources.CompanyName);
                    // Compared case-insensitively: either of the two listed company names selects
                    // the first file name, and any other name selects the second.
                    var toCreateMsTeamsSkinName = companyName.Equals("Velvodex", StringComparison.InvariantCultureIgnoreCase)
                       || companyName.Equals("IpPbx", StringComparison.InvariantCultureIgnoreCase)
                       ? "VelvodexIt! 13 [HD Microsoft Teams Light].cab"
                       : "Netphone 13 [HD Microsoft Teams Light].cab";

                    if (string.IsNullOrWhiteSpace(msTeamsSkinName))
                    {
                        globalConfigManager.WriteGlobalConfigItem("Client", "UI", "DefaultSkinMsTeams", toCreateMsTeamsSkinName);
                        ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"Default skin for MS Teams added: '{toCreateMsTeamsSkinName}'");
                    }
                    else if (msTeamsSkinName.Equals("VelvodexIt! 13 [Microsoft Teams].cab", StringComparison.InvariantCultureIgnoreCase) || msTeamsSkinName.Equals("Netphone 13 [Microsoft Teams].cab", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // in case of migration of old SIP skin set the new name
                        globalConfigManager.WriteGlobalConfigItem("Client", "UI", "DefaultSkinMsTeams", toCreateMsTeamsSkinName);
                        ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"Default skin for MS Teams updated: '{toCreateMsTeamsSkinName}'");
                    }
                    else
                    {
                        ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"Skin for MS Teams already exists: '{msTeamsSkinName}'");
                    }

                    // migrate from Port 389 to Port 636
                    var port = (int)globalConfigManager.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyPort, DefaultPortLdaps, true);
                    // A stored 389 is migrated to 636 and written back; a missing value reads as
                    // 636, and any other custom port is kept.
                    if (port == DefaultPortLdap)
                    {
                        ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"LDAP default port {DefaultPortLdap} is configured -> Update to default LDAPS port {DefaultPortLdaps}");
                        globalConfigManager.WriteGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyPort, DefaultPortLdaps);
                        port = DefaultPortLdaps;
                    }

                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"LDAPS port is: {port}");

                    // The base DN and the three DNs derived from it are read with defaults built
                    // from the base; for example, the admin default is CN=Administrator followed
                    // by the base. The values are only traced here.
                    var DN = globalConfigManager.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyDn, AdLdsValueDn, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"LDAPS distinguished name is: {DN}");
                    var phonebookDnDefault = $"{AdLdsGlobalPhonebookContainerName},{DN}";

                    var administratorDnDefault = $"CN={AdLdsAdministratorName},{DN}";
                    var readerDnDefault = $"CN={AdLdsReaderName},{DN}";

                    var ldapGlobalPhonebookDn = globalConfigManager.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyLdapGlobalPhonebookDn, phonebookDnDefault, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"{AdLdsKeyLdapGlobalPhonebookDn} is: {ldapGlobalPhonebookDn}");
                    var ldapAdminDn = globalConfigManager.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyLdapAdminDn, administratorDnDefault, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"{AdLdsKeyLdapAdminDn} is: {ldapAdminDn}");
                    var ldapReaderDn = globalConfigManager.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyLdapReaderDn, readerDnDefault, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", $"{AdLdsKeyLdapReaderDn} is: {ldapReaderDn}");

                    //// 3.Default Provisioning Configuration
                    var provisioningAuthEnabled = globalConfigManager.ReadGlobalConfigItem("DCF", "Provisioning", "Auth_Enabled", 1, true);
                    // The provisioning settings are read with their defaults and only traced.
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", string.Format("Provisioning authentication enabled flag: {0}", provisioningAuthEnabled));
                    var provisioningAutoDetectUrl = globalConfigManager.ReadGlobalConfigItem("DCF", "Provisioning", "AutoDetectUrl", 1, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", string.Format("Provisioning url auto detect flag: {0}", provisioningAutoDetectUrl));
                    var provisioningUseHttps = globalConfigManager.ReadGlobalConfigItem("DCF", "Provisioning", "HttpsProvisioning", 0, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", string.Format("Provisioning url use https flag: {0}", provisioningUseHttps));
                    var provisioningUrl = globalConfigManager.ReadGlobalConfigItem("DCF", "Provisioning", "ProvisioningUri", string.Empty, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", string.Format("Provisioning url is: {0}", provisioningUrl));
                    var provisioningUrlForMtls = globalConfigManager.ReadGlobalConfigItem("DCF", "Provisioning", "ProvisioningUri4mTls", string.Empty, true);
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", string.Format("Provisioning for mTls url is: {0}", provisioningUrlForMtls));

                    //// 4.Default Rps Configuration
                    Guid clientId = (Guid)globalConfigManager.ReadGlobalConfigItem("DCF", "System", "RpsClientId", Guid.Empty, false);
                    // RpsClientId follows the same create-once rule as the licensing ClientID.
                    if (clientId != Guid.Empty)
                    {
                        ClassTrace.TraceInfo("CheckStaticConfigurationCDS", "RpsClientId exists: {0} ", clientId);
                    }
                    else
                    {
                        clientId = Guid.NewGuid();
                        ClassTrace.TraceInfo("CheckStaticConfigurationCDS", "RpsClientId not exists - new ID to be written ID:{0}", clientId);

                        globalConfigManager.WriteGlobalConfigItem("DCF", "System", "RpsClientId", clientId);
                    }

                    //// 5. Password for local web access
                    var passwordByteArray = (byte[])globalConfigManager.ReadGlobalConfigItem("DCF", "System", "LocalWebAccessPassword");
                    // A missing local web access password gets a random 8-digit numeric value,
                    // stored DES-encrypted; an existing one is kept.
                    if (passwordByteArray == null)
                    {
                        var password = SRandomPassword.RandomNumericString(8);
                        ClassTrace.TraceInfo("CheckStaticConfigurationCDS", "password for local web access generated");
                        SCrypt crypt = new SCrypt();

                        globalConfigManager.WriteGlobalConfigItem("DCF", "System", "LocalWebAccessPassword", crypt.EncryptDES(password));
                    }
                    //// 7. Bootstrap configuration
                    var dcfDeviceDataAdapter = new DcfDataAdapter(m_CDSDBConnection.ConnectionString(false));
                    // Every run marks devices for reconnect, and the returned devices are traced
                    // by MAC address.
                    var devices = dcfDeviceDataAdapter.UpdateDevicesSetAction(DcfDeviceAction.Reconnect, true);
                    ClassTrace.Trace("CheckStaticConfigurationCDS", string.Format("Reconnect Action set for {0} devices", devices.Count));
                    ClassTrace.TraceVerbose("CheckStaticConfigurationCDS", "Reconnect Action set for :" + string.Join(", ", devices.Select(x => x.MacAddress)));
                    var firmwareDcfs = dcfDeviceDataAdapter.GetFirmwareDcfs();
                    ClassTrace.Trace("CheckStaticConfigurationCDS", string.Format("Reset last sync timestamp for {0} firmware entries", firmwareDcfs.Count));
                    // LastSync of every firmware entry is cleared, and the entries are saved back
                    // through AddFirmwareDcf.
                    foreach (var firmware in firmwareDcfs)
                    {
                        firmware.LastSync = null;
                    }
                    dcfDeviceDataAdapter.AddFirmwareDcf(firmwareDcfs);

                    //// 8. TwoFactorAuthentication for non admins
                    var nonAdminTwoFactorRequired = GetTwoFactorAuthenticationRequiredForNonAdminProfiles(m_CDSDBConnection.ConnectionString(false));
                    // If any profile without the IpPbxAdminExMgmt role has two-factor enabled, the
                    // flag is cleared for every such profile; profiles with that role are not
                    // touched.
                    if (nonAdminTwoFactorRequired)
                    {
                        ClassTrace.TraceWarning("CheckStaticConfigurationCDS", "TwoFactor authentication is for non admins is activated, TwoFactor authentication will be deactivated. (Not relevant for VelvodexON)");
                        foreach (var adminProfile in new UserDataAdapter(m_CDSDBConnection.ConnectionString(false)).GetAdministratorProfiles(true).Where(adminProfile => adminProfile.AdminProfileEntries.All(x => x.APIRoleName != BuildInRoles.IpPbxAdminExMgmt.ToString())))
                            globalConfigManager.WriteGlobalConfigItem("CDS", "STS", "T2A_" + adminProfile.DisplayName, 0);
                    }
                    
                    new ServiceConfigDataAdapter(m_CDSDBConnection.ConnectionString(false)).GetRemoteConnectorClientMode(ClassTrace);

                    // MigrateUserCredentials and CompleteGroupConfiguration let exceptions reach
                    // the outer catch, while the three calls after them catch and trace their own
                    // failures.
                    MigrateUserCredentials(platformDataAdapter, globalConfigManager);

                    CompleteGroupConfiguration();

                    SetMissingExpirationDates();

                    MigrateMsTeamsPresenceSyncConfiguration();

                    MigrateSmtpCredentials();
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceException(e, true);
                throw;
            }
        }

        /// <summary>
        /// Migrates stored SMTP credentials with the default encryption certificate. A true result
        /// is traced, and any failure is traced and ignored.
        /// </summary>
        void MigrateSmtpCredentials()
        {
            try
            {
                if (new PlatformDataAdatper(m_CDSDBConnection.ConnectionString(false)).MigrateSmtpCredentials(EncryptionCertificateProvider.GetDefault()))
                {
                    ClassTrace.Trace("MigrateSmtpCredentials", "Smtp Credentials migrated");
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("MigrateSmtpCredentials", "Failed: " + e.Message);
            }
        }

        /// <summary>
        /// Calls GetServerAndClientPassword on the production connection, then fills in missing
        /// expiration dates through the remote connector adapter. Any failure is traced and returns
        /// false, a result the caller ignores.
        /// </summary>
        bool SetMissingExpirationDates()
        {
            try
            {
                RemoteConnectorDataAdapter.GetServerAndClientPassword(this.m_CDSDBConnection);

                var remoteConnectorDataAdapter = new RemoteConnectorDataAdapter(
                    this.m_CDSDBConnection.ConnectionString(false)
                );

                remoteConnectorDataAdapter.SetMissingExpirationDates();

                return true;
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("SetMissingExpirationDates", "Failed: " + e.Message);
                ClassTrace.TraceException(e, true);
                return false;
            }
        }
        
        /// <summary>
        /// One-time migration of the old Teams presence sync service settings into a federation
        /// endpoint, guarded by the CDS/Setup/MigrateMsTeamsPresenceSyncConfiguration flag. There
        /// are three outcomes: no usable old settings, an endpoint that already exists, or a new
        /// endpoint built from the old settings. Each outcome deletes the old settings and sets the
        /// flag, and only the third returns true. An exception returns false without setting the
        /// flag, so the next run tries again.
        /// </summary>
        bool MigrateMsTeamsPresenceSyncConfiguration()
        {
            try
            {
                var changeLog = new ChangeLog(this.m_CDSDBConnection, nameof(Setup));

                var serviceConfigDataAdapter = new ServiceConfigDataAdapter(m_CDSDBConnection.ConnectionString(false));
                var federationDataAdapter = new FederationDataAdapter(m_CDSDBConnection.ConnectionString(false));
                var dmGlobalConfig = new DMGlobalConfig(m_CDSDBConnection.ConnectionString(false));

                // A flag above 0 means an earlier run finished the migration; the method then
                // returns false without reading anything else.
                var migrationFlag = (int) dmGlobalConfig.ReadGlobalConfigItem("CDS", "Setup", "MigrateMsTeamsPresenceSyncConfiguration",0, false);
                if (migrationFlag > 0)
                {
                    ClassTrace.Trace("MigrMsTeamsPresConfig", "Migration already done");
                    return false;
                }
                
                // Only non-default entries of the old service count as configured values.
                var msTeamsPresenceSyncSettings = serviceConfigDataAdapter.GetServiceConfigurations(EncryptionCertificateProvider.GetDefault())
                    .Where(x => x.Service == "MsTeamsPresenceSync" && !x.Default)
                    .ToList();

                // The two discarded outputs of the endpoint lookup are not needed here.
                var msTeamsEndpoint = federationDataAdapter.GetFederationEndpoint(FederationEndpointType.MsTeams, out _, out _);

                // A client secret entry without an encrypted value makes the old configuration
                // unusable, and it is handled like no configuration at all.
                if (msTeamsPresenceSyncSettings.Count == 0 || msTeamsPresenceSyncSettings.Any(x => x.Key == "MsTeamsClientSecret" && x.ValueStringEncrypted == null))
                {
                    ClassTrace.Trace("MigrMsTeamsPresConfig", "No old MsTeamsPresenceSync configuration found");

                    dmGlobalConfig.WriteGlobalConfigItem("CDS", "Setup", "MigrateMsTeamsPresenceSyncConfiguration", 1);
                    
                    serviceConfigDataAdapter.DeleteServiceConfiguration("MsTeamsPresenceSync", info => { });

                    // Keeps the endpoint's enabled state when an endpoint exists, false otherwise,
                    // and turns presence sync off.
                    federationDataAdapter.SetFederationEndpointFunctions(msTeamsEndpoint?.Enabled == true, false, false, PresenceStatusSyncMode.Off);

                    return false;
                }
                
                if (msTeamsEndpoint != null)
                {
                    ClassTrace.Trace("MigrMsTeamsPresConfig", "Federation Endpoint Config already exists.");
                    // The existing endpoint keeps its enabled state and only gets the sync mode
                    // from the old MsTeamsStatusSyncMode setting, or Off when that setting is
                    // missing.
                    federationDataAdapter.SetFederationEndpointFunctions(msTeamsEndpoint.Enabled, false, false,
                        MapPresenceStatusSyncMode(msTeamsPresenceSyncSettings.Where(s => s.Key == "MsTeamsStatusSyncMode")
                            .Select(v => v.ValueDword).FirstOrDefault())
                    );
                    
                    serviceConfigDataAdapter.DeleteServiceConfiguration("MsTeamsPresenceSync", info => { });
                    
                    changeLog.WriteChangeLog();

                    dmGlobalConfig.WriteGlobalConfigItem("CDS", "Setup", "MigrateMsTeamsPresenceSyncConfiguration", 1);

                    return false;
                }

                // Required for building the new endpoint; an empty value throws, which ends in the
                // catch without setting the flag.
                var domainId = msTeamsPresenceSyncSettings.Where(s => s.Key == "MsTeamsAzureAdInstanceUrl").Select(v => v.ValueString)
                    .FirstOrDefault();
                
                if (string.IsNullOrEmpty(domainId))
                {
                    throw new SSystemException("MsTeamsAzureAdInstanceUrl is not configured");
                }
                
                // The directory id is the last path segment of the old instance URL: a value
                // ending in /abc yields abc, and a value without a slash is used whole.
                domainId = domainId.Substring(domainId.LastIndexOf('/') + 1);
                // The metadata document URL is the public v2.0 discovery document for that
                // directory.
                var metaDataDocument = "https://login.microsoftonline.com/" + domainId + "/v2.0/.well-known/openid-configuration";
                var secret = msTeamsPresenceSyncSettings.Where(s => s.Key == "MsTeamsClientSecret").Select(v => v.ValueString)
                    .FirstOrDefault();
                
                // The new endpoint is enabled, with authentication, calendar and contact sync off
                // and ad hoc user synchronization; its sync mode comes from the old status sync
                // setting.
                msTeamsEndpoint = new FederationEndpoint
                {
                    AuthenticationEnabled = false,
                    DisplayName = "Microsoft Entra ID",
                    CalendarSyncEnabled = false,
                    ContactSyncEnabled = false,
                    Enabled = true,
                    ApplicationId = msTeamsPresenceSyncSettings.Where(s => s.Key == "MsTeamsAppGuid").Select(v => v.ValueString)
                        .FirstOrDefault(),
                    DomainId = domainId,
                    MetadataDocument = metaDataDocument,
                    GraphApiUrl = "https://graph.microsoft.com",
                    Credential = new Credentials
                    {
                        UserName = "Secret",
                        CredentialType = CredentialType.Secret
                    },
                    PresenceSyncMode = MapPresenceStatusSyncMode(msTeamsPresenceSyncSettings.Where(s => s.Default == false && s.Key == "MsTeamsStatusSyncMode").Select(v => v.ValueDword).FirstOrDefault()),
                    EndpointType = FederationEndpointType.MsTeams,
                    UserSynchronization = UserSyncType.AdHoc
                };

                // The secret is stored through the credential helper with the default encryption
                // certificate before the endpoint is added.
                CredentialsExt.SetPassword(msTeamsEndpoint.Credential, EncryptionCertificateProvider.GetDefault(), secret, false);
                
                federationDataAdapter.AddFederationEndpoint(msTeamsEndpoint);
                
                // Only this path records each deleted setting in the change log before writing it.
                serviceConfigDataAdapter.DeleteServiceConfiguration("MsTeamsPresenceSync", info => { changeLog.Add(info); });
                
                changeLog.WriteChangeLog();

                // The flag is set last, so a failure before this point lets the migration run
                // again.
                dmGlobalConfig.WriteGlobalConfigItem("CDS", "Setup", "MigrateMsTeamsPresenceSyncConfiguration", 1);

                return true;
            }
            catch (Exception e)
            {
                ClassTrace.TraceError(nameof(MigrateMsTeamsPresenceSyncConfiguration), "Failed: " + e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Casts the stored number directly to the enum. Null, which FirstOrDefault returns when no
        /// setting exists, maps to Off.
        /// </summary>
        private static PresenceStatusSyncMode MapPresenceStatusSyncMode(int? value)
        {
            if (!value.HasValue)
            {
                return PresenceStatusSyncMode.Off;
            }
            
            return (PresenceStatusSyncMode)value.Value;
        }

        /// <summary>
        /// Fills groups whose location id or profile id is 0 with the default location and the
        /// internal-calls profile, updating each group separately. Ids that are already set stay as
        /// they are, and nothing happens when no group is incomplete.
        /// </summary>
        private void CompleteGroupConfiguration()
        {
            var groupDataAdapter = new GroupDataAdapter(this.m_CDSDBConnection.ConnectionString(false));
            // Zero is treated as unset for both ids.
            var incompleteGroups = groupDataAdapter.GetAllGroups().Where(x => x.LocationId == 0 || x.ProfileId == 0).ToList();

            if (incompleteGroups.Count == 0)
            {
                ClassTrace.Trace("CompleteGroupConfiguration", "No incomplete group config");
                return;
            }
           
            var platformDataAdapter = new PlatformDataAdatper(this.m_CDSDBConnection.ConnectionString(false));
            var locationDataAdapter = new LocationDataAdapter(this.m_CDSDBConnection.ConnectionString(false));
            
            // Both defaults are fetched once, after the empty check, and reused for every group.
            var callingRightsProfileId = platformDataAdapter.GetInternalCallsAccessProfileId();
            var defaultLocationId = locationDataAdapter.GetDefaultLocationId();

            incompleteGroups.ForEach(x =>
            {
                if (x.LocationId == 0)
                {
                    x.LocationId = defaultLocationId;
                }

                if (x.ProfileId == 0)
                {
                    x.ProfileId = callingRightsProfileId;
                }

                groupDataAdapter.UpdateGroup(x);
            });

            ClassTrace.Trace("CompleteGroupConfiguration", $"Group config completed for {incompleteGroups.Count} groups");
        }

        /// <summary>
        /// Turns off expiry of the default initial password, then migrates user credentials under
        /// the default SIP realm and writes back the legacy SIP credentials the migration returns.
        /// A failing SIP credential is traced and skipped; other failures propagate.
        /// </summary>
        private void MigrateUserCredentials(PlatformDataAdatper platformDataAdapter, DMGlobalConfig dmConfig)
        {
            platformDataAdapter.DisableDefaultInitialPasswordExpiration();
            
            var ds = new DataSetGlobalConfig();
            dmConfig.fillDataSet(ref ds);
            // The realm is used only when global config has exactly one row with a non-null
            // DefaultSIPRealm; otherwise an empty realm is passed.
            string realm = ds.GlobalConfig.Count == 1 && !ds.GlobalConfig[0].IsDefaultSIPRealmNull() ? ds.GlobalConfig[0].DefaultSIPRealm : "";

            // The returned items are joined into the trace line below, and the SIP credentials to
            // recreate come back through sipCredentials.
            var res = new LoginDataAdapter(m_CDSDBConnection.ConnectionString(false)).MigrateUserCredentials(realm, out var sipCredentials);

            var userDa = new UserDataAdapter(m_CDSDBConnection.ConnectionString(false));
            sipCredentials.ForEach(x =>
            {
                try
                {
                    userDa.PutSipCredentials(x);
                }
                catch (Exception e)
                {
                    ClassTrace.TraceWarning("CheckStaticConfigurationCDS",
                        $"Cannot create legacy sip credentials for SIPUserID {x.SIPUserID}, UserID{x.UserID}. Message: {e.Message}");
                }
            });

            ClassTrace.Trace("CheckStaticConfigurationCDS", "User Credentials migrated for " + String.Join(", ", res));
        }

        #endregion

        #region Security

        /// <summary>
        /// Adds the account running this application to the IpPbxAdministrator role.
        /// </summary>
        public void AddLocalSystem2AdminUsers()
        {
            // Errors are traced and swallowed, so setup continues without the account.
            try
            {
                Security s = new Security(m_CDSDBConnectionAdmin.ConnectionString(false));

                ClassTrace.TraceInfo("AddLocalSystem2AdminUsers");
                // add local system account
                s.AddSystemUser2AdminProfile(DefaultAdminProfile);
                ClassTrace.TraceVerbose("done");
            }
            catch (Exception e)
            {
                ClassTrace.TraceException(e, true);
            }
        }

        #endregion

        /// <summary>
        /// Returns false instead of throwing. It reads the remote connector configuration, or uses
        /// an empty one when none is stored, and binds certificates for its FQDN list plus this
        /// host.
        /// </summary>
        public bool ConfigureHttp()
        {
            try
            {
                var remoteConnectorConfig = new RemoteConnectorDataAdapter(m_CDSDBConnection.ConnectionString(false)).GetRemoteConnectorConfig(false) ??
                                            new RemoteConnectorConfig();

                return AddUrlAndSslCertificate(remoteConnectorConfig.GetFqdnList());
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("ConfigureHttp", "Failed with: " + e.Message);
                ClassTrace.TraceException(e, true);
                return false;
            }
        }

        /// <summary>
        /// Returns the machine's DNS domain only if DomainAttribute accepts it; no domain or an
        /// invalid one gives an empty string.
        /// </summary>
        public static string DetermineComputersDomain()
        {
            // Get the DomainName
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

            if (string.IsNullOrEmpty(domainName))
            {
                return string.Empty;
            }

            IpPbx.Configuration.Model.DataAnnotations.DomainAttribute domainAttribute = new IpPbx.Configuration.Model.DataAnnotations.DomainAttribute();

            if (!domainAttribute.IsValid(domainName))
            {
                return string.Empty;
            }

            return domainName;
        }

        #region InternalHelper

        /// <summary>
        /// Reads the default feature, empty feature and admin profile ids from global config and
        /// repairs stale ones. A stored 0, or an id whose profile no longer exists, triggers a
        /// lookup by the standard name and then a fallback, and the repaired id is written back. On
        /// failure the outputs keep what was set so far, starting from feature 1, empty 0 and admin
        /// 1, and the error is only traced.
        /// </summary>
        public void GetDefaultProfileIds(out Int32 DefaultFeatureProfileID, out Int32 DefaultEmptyFeatureProfileID, out Int32 DefaultAdminProfileID)
        {
            DefaultFeatureProfileID = 1;
            DefaultAdminProfileID = 1;
            DefaultEmptyFeatureProfileID = 0;

            try
            {
                // Set Profile IDs
                DMGlobalConfig dmConfig = new DMGlobalConfig(m_CDSDBConnection.ConnectionString(false));
                // Each read defaults to 0, which marks the id as missing for the checks below.
                DefaultFeatureProfileID = (Int32)dmConfig.ReadGlobalConfigItem("CDS", "GlobalConfig",
                                                                               "DefaultFeatureProfile", 0, false);
                DefaultAdminProfileID = (Int32)dmConfig.ReadGlobalConfigItem("CDS", "GlobalConfig",
                                                                             "DefaultAdminProfile", 0, false);
                DefaultEmptyFeatureProfileID = (Int32)dmConfig.ReadGlobalConfigItem("CDS", "GlobalConfig",
                                                                                    "DefaultEmptyFeatureProfile", 0,
                                                                                    false);

                // A missing admin id is looked up by the name in DefaultUserAdminProfile and falls
                // back to 1 when no profile has that name.
                if (DefaultAdminProfileID == 0)
                {
                    DMSecurity securitydb = new DMSecurity(m_CDSDBConnection.ConnectionString(false));
                    DataSetSecurity ds = new DataSetSecurity();
                    securitydb.fillDataSetWithAdminProfiles(ref ds);
                    // search for the default profile
                    DataRow[] row = ds.AdminProfiles.Select("Name='" + DefaultUserAdminProfile + "'");
                    // The row filter embeds the profile name in single quotes.
                    if (row.Length == 0)
                    {
                        DefaultAdminProfileID = 1;
                    }
                    else
                    {
                        DefaultAdminProfileID = ((DataSetSecurity.AdminProfilesRow)row[0]).AdminProfileID;
                    }
                    // The chosen admin id is stored, so the next run reads a non-zero value and
                    // skips this lookup.
                    dmConfig.WriteGlobalConfigItem(
                        "CDS", "GlobalConfig", "DefaultAdminProfile", DefaultAdminProfileID);
                }

                // A stored feature id whose profile was deleted is reset to 0, so the next block
                // chooses a new one.
                if (DefaultFeatureProfileID != 0)
                {
                    DMFeatureProfiles FeatureProfileManager = new DMFeatureProfiles(m_CDSDBConnection);
                    DataSetFeatureProfile ds = new DataSetFeatureProfile();
                    FeatureProfileManager.fillDataSetByFeatureProfileID(ref ds, DefaultFeatureProfileID,
                                                                        DMFeatureProfiles.SubtableNames.None);
                    if (ds.FeatureProfile.Count == 0)
                    {
                        // choosen default profile does not longer available
                        ClassTrace.Trace("GetDefaultProfileIds", "Current Default Feature Profile does not longer exist");
                        DefaultFeatureProfileID = 0;
                    }
                }

                // The replacement is the profile named by DefaultFeatureProfile, else the first of
                // all profiles, else 1 when none exist; the result is written back.
                if (DefaultFeatureProfileID == 0)
                {
                    DMFeatureProfiles FeatureProfileManager = new DMFeatureProfiles(m_CDSDBConnection);
                    DataSetFeatureProfile ds = new DataSetFeatureProfile();
                    FeatureProfileManager.fillDataSetByFeatureProfileName(ref ds, DefaultFeatureProfile,
                                                                          DMFeatureProfiles.SubtableNames.None);
                    if (ds.FeatureProfile.Rows.Count == 0)
                    {
                        FeatureProfileManager.fillDataSetAll(ref ds, DMFeatureProfiles.SubtableNames.None);
                    }
                    if (ds.FeatureProfile.Rows.Count == 0)
                    {
                        // choosen default profile does not longer available
                        ClassTrace.TraceWarning("GetDefaultProfileIds", "No Feature Profile found");
                        DefaultFeatureProfileID = 1;
                    }
                    else
                    {
                        ClassTrace.Trace("GetDefaultProfileIds", "New Default FeatureProfile: {0}",
                                         ds.FeatureProfile[0].Name);
                        DefaultFeatureProfileID = ((DataSetFeatureProfile.FeatureProfileRow)ds.FeatureProfile.Rows[0]).
                                                      FeatureProfileID;
                    }
                    dmConfig.WriteGlobalConfigItem(
                        "CDS", "GlobalConfig", "DefaultFeatureProfile", DefaultFeatureProfileID);
                }

                // A stored empty-profile id must still exist and carry the
                // DefaultEmptyFeatureProfile name. If the name differs, the id of the profile with
                // that name replaces it when one exists; otherwise the old id stays.
                if (DefaultEmptyFeatureProfileID != 0)
                {
                    DMFeatureProfiles FeatureProfileManager = new DMFeatureProfiles(m_CDSDBConnection);
                    DataSetFeatureProfile ds = new DataSetFeatureProfile();
                    FeatureProfileManager.fillDataSetByFeatureProfileID(ref ds, DefaultEmptyFeatureProfileID,
                                                                        DMFeatureProfiles.SubtableNames.None);
                    if (ds.FeatureProfile.Count == 0)
                    {
                        // choosen default profile does not longer available
                        ClassTrace.Trace("GetDefaultProfileIds",
                                         "Current Empty Feature Profile does not longer exist");
                        DefaultEmptyFeatureProfileID = 0;
                    }
                    else if (!ds.FeatureProfile.First().Name.Equals(DefaultEmptyFeatureProfile))
                    {
                        // The data set is cleared before the name lookup, so the old row cannot be
                        // taken as the result.
                        ds.Clear();
                        FeatureProfileManager.fillDataSetByFeatureProfileName(ref ds, DefaultEmptyFeatureProfile,
                                                                              DMFeatureProfiles.SubtableNames.None);
                        var row = ds.FeatureProfile.FirstOrDefault();
                        if (row != null)
                        {
                            DefaultEmptyFeatureProfileID = row.FeatureProfileID;
                            ClassTrace.Trace("GetDefaultProfileIds", "New Empty FeatureProfile: '{0}':{1}",
                                             row.Name, row.FeatureProfileID);
                            dmConfig.WriteGlobalConfigItem(
                                "CDS", "GlobalConfig", "DefaultEmptyFeatureProfile", DefaultEmptyFeatureProfileID);
                        }
                    }
                }

                // When no empty profile exists, the default feature profile id is used and stored
                // in its place.
                if (DefaultEmptyFeatureProfileID == 0)
                {
                    DMFeatureProfiles FeatureProfileManager = new DMFeatureProfiles(m_CDSDBConnection);
                    // IMPORTANT: Currently Internal Feature Profiles are not searched
                    DataSetFeatureProfile ds = new DataSetFeatureProfile();
                    FeatureProfileManager.fillDataSetByFeatureProfileName(ref ds, DefaultEmptyFeatureProfile,
                                                                          DMFeatureProfiles.SubtableNames.None);
                    if (ds.FeatureProfile.Rows.Count == 0)
                    {
                        DefaultEmptyFeatureProfileID = DefaultFeatureProfileID;
                        ClassTrace.TraceWarning("GetDefaultProfileIds",
                                                "No Empty Feature Profile found using default feature profile");
                    }
                    else
                    {
                        DefaultEmptyFeatureProfileID = ((DataSetFeatureProfile.FeatureProfileRow)ds.FeatureProfile.Rows[0]).
                                                           FeatureProfileID;
                        ClassTrace.Trace("GetDefaultProfileIds", "New Empty FeatureProfile: {0}",
                                         ds.FeatureProfile[0].Name);
                    }
                    dmConfig.WriteGlobalConfigItem(
                        "CDS", "GlobalConfig", "DefaultEmptyFeatureProfile", DefaultEmptyFeatureProfileID);
                }
            }
            catch (Exception exc)
            {
                ClassTrace.TraceError("GetDefaultProfileIds failed");
                ClassTrace.TraceException(exc);
            }
        }
        #endregion

        public SDBConnection AdminCDSConnection
        {
            get { return m_CDSDBConnectionAdmin; }
            set { m_CDSDBConnectionAdmin = value; }
        }

        /// <summary>
        /// The connection to the CDS OLTP database
        /// </summary>
        public SDBConnection ProductionCDSConnection
        {
            get { return m_CDSDBConnection; }
            set { m_CDSDBConnection = value; }
        }


        /// <summary>
        /// Grants the install administrator role to the given identity through the production
        /// connection.
        /// </summary>
        public void GrantRoleInstallAdministrator(IIdentity adminIdentitiy)
        {
            SqlConnection adminConnection = new SqlConnection(m_CDSDBConnection.ConnectionString(false));
            Security s = new Security(m_CDSDBConnection.ConnectionString(false));
            s.GrantRoleInstallAdministrator(adminIdentitiy);
        }

        public void RevokeRoleInstallAdministrator()
        {
            SqlConnection adminConnection = new SqlConnection(m_CDSDBConnection.ConnectionString(false));
            Security s = new Security(m_CDSDBConnection.ConnectionString(false));
            s.RevokeRoleInstallAdministrator();
        }

        /// <summary>
        /// Count is set on every path. A negative count from the user manager is reported as
        /// UserTableNotFound with count 0, and any exception as DatabaseNotReachable with count 0.
        /// </summary>
        public GetUserCountResult GetUserCount(out Int32 Count)
        {
            GetUserCountResult result = GetUserCountResult.Valid;
            try
            {
                DMUser usermanager = new DMUser(m_CDSDBConnectionAdmin.ConnectionString(false));
                DataSetUser user = new DataSetUser();
                Count = usermanager.GetUserCount();
                if (Count < 0)
                {
                    Count = 0;
                    result = GetUserCountResult.UserTableNotFound;
                }
            }
            catch
            {
                Count = 0;
                result = GetUserCountResult.DatabaseNotReachable;
            }
            return result;
        }

        /// <summary>
        /// Reads and writes the licensing server type in global config through the admin
        /// connection; a missing value reads as 0.
        /// </summary>
        public ServerType ServerType
        {
            get
            {
                DMGlobalConfig globalConfig = new DMGlobalConfig(m_CDSDBConnectionAdmin.ConnectionString(false));
                return (ServerType)globalConfig.ReadGlobalConfigItem(AdLdsSection, "Licensing", "ServerType", 0, false);
            }
            set
            {
                DMGlobalConfig globalConfig = new DMGlobalConfig(m_CDSDBConnectionAdmin.ConnectionString(false));
                globalConfig.WriteGlobalConfigItem(AdLdsSection, "Licensing", "ServerType", (int)value);
            }
        }

        /// <summary>
        /// Opens a net.tcp client to the server registration service on host and calls
        /// TestConnection; the port comes from global config and defaults to 9095. The binding
        /// turns message and transport security off and raises size limits to Int32.MaxValue, and
        /// the client certificate is looked up by subject in the machine store. Any failure is
        /// converted by SSoapException.getException and thrown.
        /// </summary>
        public void TestLicenseConnection(string host)
        {
            try
            {
                DMGlobalConfig globalConfig = new DMGlobalConfig(m_CDSDBConnection.ConnectionString(false));
                SWCWSRegistration.ServerRegistrationFacadeClient ws = null;

                // local is accepted as an alias for localhost.
                if (host.ToLower().Equals("local")) host = "localhost";
                Int32 port = (Int32)globalConfig.ReadGlobalConfigItem(AdLdsSection, "LicenseServer", "Port", 9095, false);


                NetTcpBinding endPointBinding = new NetTcpBinding();
                endPointBinding.MaxReceivedMessageSize = Int32.MaxValue;
                endPointBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                endPointBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
                endPointBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
                endPointBinding.Security.Message.ClientCredentialType = MessageCredentialType.None;
                endPointBinding.Security.Mode = SecurityMode.None;
                endPointBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;

                string epUri = String.Format("net.tcp://{0}:{1}/{2}", host, port, "ConfigDataStore/CServerRegistrationFacadeImpl");
                endPointBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                EndpointAddress ep = new EndpointAddress(new Uri(epUri));

                ws = new SWCWSRegistration.ServerRegistrationFacadeClient(endPointBinding, ep);
                ClassTrace.TraceVerbose("_initializeReportingProxy", "{0}: Uri:{1}", ws.GetType().Name, ep.Uri.ToString());
                // The service may identify the caller but not impersonate it.
                ws.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Identification;
                ws.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectDistinguishedName, "CN=IpPbx");
                // The server certificate is validated by chain trust.
                ws.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.ChainTrust;
                ws.TestConnection();
                ws.Close();
            }
            catch (Exception exc)
            {
                throw SSoapException.getException(exc, ClassTrace);
            }
        }

        /// <summary>
        /// True when the setup-mode query succeeds at all, whatever flag it returns; any exception,
        /// including a DNS failure in GetIpAddress, gives false.
        /// </summary>
        public static bool IsCDSRunning(string Host, ushort TCPPort)
        {
            ClassTrace.TraceInfo("IsCDSRunning", "({0},{1}", Host, TCPPort);

            try
            {
                // A successful reply shows the service answers on that address and port; the
                // returned flag is ignored.
                SWConfigDataSharedLib.Config.Config.GetSetupModusEnabled(GetIpAddress(Host), TCPPort);
                return true;
            }
            catch (Exception exc)
            {
                ClassTrace.TraceInfo("IsCDSRunning",
                                      "Caling GetSetupModusEnabled. Getting execption {0}:{1}",
                                      exc.GetType().Name, exc.Message);

                if (ClassTrace.TraceSwitch.TraceVerbose)
                    ClassTrace.TraceException(exc, true);

                return false;
            }
        }

        public static bool IsCDSSetupModusEnabled(string Host)
        {
            return IsCDSSetupModusEnabled(Host, (ushort)LibManager.DefaultTCPPort);
        }

        /// <summary>
        /// Returns the service's setup-mode flag, or false when the query fails; the result is
        /// traced in both cases.
        /// </summary>
        public static bool IsCDSSetupModusEnabled(string Host, ushort TCPPort)
        {
            bool result = false;
            try
            {
                result = SWConfigDataSharedLib.Config.Config.GetSetupModusEnabled(GetIpAddress(Host), TCPPort);
            }
            catch (Exception exc)
            {
                ClassTrace.TraceInfo("IsCDSSetupModusEnabled",
                                      "Caling GetSetupModusEnabled. Getting execption {0}: {1}",
                                      exc.GetType().Name, exc.Message);

                if (ClassTrace.TraceSwitch.TraceVerbose)
                    ClassTrace.TraceException(TraceLevel.Verbose, exc, true);

                result = false;
            }

            ClassTrace.TraceInfo(STrace.GetCurrentMethodName(),
                                  "Setup Modus on ({0},{1}) enabled: {2}", Host, TCPPort, result);

            return result;
        }

        /// <summary>
        /// Setting default values for some database options that i.e. might be wrong as they have no sql server default values.
        /// </summary>
        public void SetDefaultDBOptions()
        {
            // All four changes share one try, so a failure skips the remaining ones and is only
            // traced; callers continue either way.
            try
            {
                // set auto close=false, as auto start makes problems while multiple instances are starting
                m_CDSDBConnectionAdmin.SetDatabaseOption("AUTO_CLOSE", false);
                m_CDSDBConnectionAdmin.SetDatabaseOption("AUTO_SHRINK", false);
                m_CDSDBConnectionAdmin.SetDatabaseOption("QUOTED_IDENTIFIER", true);
                m_CDSDBConnectionAdmin.SetDatabaseCompatibilityLevel(); // default latest supported by sql server
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("SetDefaultDBOptions", "Setting of datbase options failed with: {0}", e.Message);
            }
        }

        private static string GetIpAddress(string host)
        {
            if (string.IsNullOrEmpty(host) ||
                host.ToLower().Equals("localhost")
                || host.ToLower().Equals("local")
                || host.ToLower().Equals("loopback"))
            {
                return "127.0.0.1";
            }

            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                //Internal error
                IPAddress[] addresses = Dns.GetHostAddresses(host);
                if (addresses.Length == 0)
                {
                    throw new SSystemException("DNS resolution of reporting service failed");
                }
                return addresses[0].ToString();
            }
            return host;
        }

        /// <summary>
        /// Adds an admin profile row of class Role with the given name when none exists.
        /// </summary>
        public void EnsureAdminProfile(string name)
        {
            try
            {
                DMSecurity securitydb = new DMSecurity(m_CDSDBConnection.ConnectionString(false));
                DataSetSecurity ds = new DataSetSecurity();
                securitydb.fillDataSetByName(ref ds, name, DMSecurity.SubtableNames.All);
                if (ds.AdminProfiles.Count == 0)
                {
                    // write the role name whereclause
                    ds.AdminProfiles.AddAdminProfilesRow(name, false, (Int16)AdminProfileClass.Role, "setup", false,
                                                            "setup", 1);
                    securitydb.updateAdminRows(ds);
                }
            }
            catch (Exception exc)
            {
                // Ignore any exception, because role might be created by two
                // instances of setup
                ClassTrace.TraceError("EnsureAdminProfiles",
                                       "Admin Profile could not be found or crreated: Message: {0}", exc.Message);
                ClassTrace.TraceException(exc, true);
            }
        }

        #region FileSupport

        /// <summary>
        /// Starts an import pass by recording the ids of every file now in the scope, so that files
        /// not re-added through AddFileEx can be listed or deleted afterwards.
        /// </summary>
        public void StartImportOfScope(FileScope scope, Nullable<Int32> userId, Nullable<Int32> groupId)
        {
            var fileAdapter = new FileDataAdapter();
            // Calling it again replaces the set and discards ids that were not handled yet.
            _scopeFileIds = fileAdapter.GetFileIdsFromScope(scope, userId, groupId);
        }

        /// <summary>
        /// Returns a copy of the ids not yet re-added; the list is empty before StartImportOfScope
        /// or after DeleteRemainingFileIdsInScope.
        /// </summary>
        public List<Guid> GetRemainingFileIdsInScope()
        {
            if (_scopeFileIds == null)
            {
                return new List<Guid>(); 
            }

            return _scopeFileIds.ToList();
        }

        /// <summary>
        /// Deletes each remaining file whose data still exists, first its file entry and then its
        /// stored data. It then ends the pass by clearing the set and returns the ids it held,
        /// including ones whose data was already gone.
        /// </summary>
        public List<Guid> DeleteRemainingFileIdsInScope()
        {
            if (_scopeFileIds == null)
            {
                return new List<Guid>();
            }

            var genericFileOperationAdapter = new GenericFileOperationAdapter(m_CDSDBConnectionAdmin);
            var dbFileDataAdapter = new DbFileDataAdapter();
            foreach (var guid in _scopeFileIds)
            {
                var fileData = dbFileDataAdapter.GetFileDataInformation(guid);
                if (fileData != null)
                {
                    // If either delete throws, the exception propagates and the set stays in place
                    // for another attempt.
                    DMFiles.DeleteFile(guid);
                    genericFileOperationAdapter.DeleteFileData(fileData);
                }
            }

            var returnValue = _scopeFileIds.ToList();
            _scopeFileIds = null;
            return returnValue;
        }

        public FileDataManagerConfig GetFileDatamanagerConfig()
        {
            return new FileDataManagerConfig(null);
        }

        public void SetInstanceId(string instanceId)
        {
            SWConfigDataWSLib.Server.LicenseManager.InstanceId = instanceId;
        }

        /// <summary>
        /// Uses a SQL command timeout of 60.
        /// </summary>
        public void AddFileEx(string Name, FileScope Scope, string Category, int UserID, int GroupID, bool bHidden, bool bPrivate, string Description, bool bSystem, bool bReadOnly, bool bCompressed, string Culture, string SourceFileName, bool Overwrite, bool bFileDataIsCompressed = false)
        {
            AddFileEx(Name, Scope, Category, UserID, GroupID, bHidden, bPrivate, Description, bSystem, bReadOnly, bCompressed, Culture, SourceFileName, Overwrite, 60, bFileDataIsCompressed);
        }

        /// <summary>
        /// Adds or overwrites a file through the admin connection and removes its id from the
        /// pending import set, so DeleteRemainingFileIdsInScope does not delete it.
        /// </summary>
        public void AddFileEx(string Name, FileScope Scope, string Category, int UserID, int GroupID, bool bHidden, bool bPrivate, string Description, bool bSystem, bool bReadOnly, bool bCompressed, string Culture, string SourceFileName, bool Overwrite, int SqlCommandTimeout, bool bFileDataIsCompressed = false)
        {
            var genericFileOperationAdapter = new GenericFileOperationAdapter(m_CDSDBConnectionAdmin);
            Guid fileDataId = genericFileOperationAdapter.AddFile(
                Name, Scope, Category,
                UserID, GroupID, bHidden, bPrivate,
                Description, bSystem, bReadOnly, bCompressed, Culture,
                SourceFileName, Overwrite, SqlCommandTimeout, bFileDataIsCompressed, null);

            // Without an active import pass the id is not tracked.
            if (_scopeFileIds != null)
            {
                _scopeFileIds.Remove(fileDataId);
            }
        }

        /// <summary>
        /// These three methods pass 0 for the user or group that is not targeted; failures are
        /// traced and rethrown.
        /// </summary>
        public void DeleteAllSystemFiles()
        {
            try
            {
                DMFiles filemanager = new DMFiles(this.AdminCDSConnection, true);
                filemanager.DeleteAllSystemFiles(0, 0);
            }
            catch (Exception exc)
            {
                ClassTrace.TraceError("DeleteAllSystemFiles", "Failed {0}", exc.Message);
                throw;
            }
        }

        public void DeleteAllSystemFilesForUser(int UserID)
        {
            try
            {
                DMFiles filemanager = new DMFiles(this.AdminCDSConnection, true);
                filemanager.DeleteAllSystemFiles(UserID, 0);
            }
            catch (Exception exc)
            {
                ClassTrace.TraceError("DeleteAllSystemFiles", "Failed {0}", exc.Message);
                throw;
            }
        }

        public void DeleteAllSystemFilesForGroup(int GroupID)
        {
            try
            {
                DMFiles filemanager = new DMFiles(this.AdminCDSConnection, true);
                filemanager.DeleteAllSystemFiles(0, GroupID);
            }
            catch (Exception exc)
            {
                ClassTrace.TraceError("DeleteAllSystemFiles", "Failed {0}", exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes file data that is no longer referenced, one id at a time. The catch sits outside
        /// the loop, so the first failure ends the pass and is only traced.
        /// </summary>
        public void RemoveAbandonedFileData()
        {
            try
            {
                DMFiles dmfile = new DMFiles();
                foreach (Guid fileDataId in dmfile.GetAbandonedFileDataIds())
                {
                    ClassTrace.TraceInfo("RemoveAbandonedFileData", "Abandoned FileData {0} will be removed", fileDataId);
                    var removed = dmfile.DeleteFileData(fileDataId);
                    ClassTrace.TraceVerbose("RemoveAbandonedFileData", "Abandoned FileData removed={0}", removed);
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("RemoveAbandonedFileData", "Failed with {0}", e.Message);
                if (ClassTrace.TraceSwitch.TraceVerbose)
                    ClassTrace.TraceException(e, true);
            }
        }
        #endregion

        /// <summary>
        /// Deletes an existing URL reservation for baseUrl and port under both values of the first
        /// flag. Failures are traced, and the second check still runs.
        /// </summary>
        static void CleanUp(String baseUrl, Int32 port)
        {
            string result;
            if (HttpConfig.IsUrlRegistered(true, baseUrl, port, out result))
            {
                if (!HttpConfig.UrlDeleteRegisteration(true, baseUrl, port, out result))
                {
                    ClassTrace.TraceError("AddUrlAndSslCertificate", "delete urlacl failed:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
            }

            if (HttpConfig.IsUrlRegistered(false, baseUrl, port, out result))
            {
                if (!HttpConfig.UrlDeleteRegisteration(false, baseUrl, port, out result))
                {
                    ClassTrace.TraceError("AddUrlAndSslCertificate", "delete urlacl failed:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
            }
        }

        /// <summary>
        /// Reserves the URLs for ports 9100, 9101 and 9200 after removing older reservations, then
        /// binds TLS certificates to 9100 and 9101. An existing binding is kept only if
        /// CheckExistingCertificate accepts it; otherwise it is unbound, removed from the machine
        /// store and replaced. The certificate chosen for 9100 is carried into the 9101 pass, so
        /// both ports normally share one. Returns false only when 9101 could not be bound.
        /// </summary>
        bool AddUrlAndSslCertificate(List<string> fqdnCollection)
        {
            // Also adds this host's FQDN and IP address to fqdnCollection, so the certificate
            // checks and the generated subject alternative names include them.
            var subjectNameFqdn = CompleteFqdnCollection(fqdnCollection);

            X509Certificate2 cert = null;
            string result = string.Empty;

            try
            {
                // Removes reservations under both base names for the three ports before
                // registering again; any error is traced and registration continues.
                CleanUp("cirrus", 9100);
                CleanUp("cirrus", 9101);
                CleanUp("ippbx", 9100);
                CleanUp("ippbx", 9101);
                CleanUp("ippbx", 9200);
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "CleanUp Failes");
                ClassTrace.TraceException(e, true);
            }

            try
            {
                // Ports 9100 and 9101 are reserved with the first flag true and 9200 with false;
                // each failure is traced without stopping the rest.
                if (!HttpConfig.UrlRegister(true, "ippbx", 9100, out result))
                {
                    ClassTrace.TraceError("AddUrlAndSslCertificate", "add urlacl for 9100 failed:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
                else
                {
                    ClassTrace.Trace("AddUrlAndSslCertificate", "add urlacl for 9100:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "add urlacl 9100 failed");
                ClassTrace.TraceException(e, true);
            }

            try
            {
                if (!HttpConfig.UrlRegister(true, "ippbx", 9101, out result))
                {
                    ClassTrace.TraceError("AddUrlAndSslCertificate", "add urlacl for 9101 failed:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
                else
                {
                    ClassTrace.Trace("AddUrlAndSslCertificate", "add urlacl for 9101:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "add urlacl 9101 failed");
                ClassTrace.TraceException(e, true);
            }

            try
            {
                if (!HttpConfig.UrlRegister(false, "ippbx", 9200, out result))
                {
                    ClassTrace.TraceError("AddUrlAndSslCeritficate", "add urlacl for 9200 failed:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
                else
                {
                    ClassTrace.Trace("AddUrlAndSslCeritficate", "add urlacl for 9200:");
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("AddUrlAndSslCeritficate", "add urlacl 9200 failed");
                ClassTrace.TraceException(e, true);
            }

            // Each do-while pass makes at most four attempts: counter++ < 3 is checked after
            // attempts 0 through 3, and a continue jumps to that same check.
            var counter = 0;
            var success = false;
            Guid appId;

            do
            {
                try
                {
                    ClassTrace.Trace("AddUrlAndSslCertificate", "Cert 9100");
                    // Reads the certificate bound to 9100 together with the application id of that
                    // binding.
                    X509Certificate2 boundCert = HttpConfig.GetSslCertificate(9100, out appId, out result);

                    bool valid;
                    // A certificate rejected by the check is unbound and deleted from the machine
                    // store before a replacement is bound.
                    boundCert = CheckExistingCertificate(fqdnCollection, boundCert, out valid);

                    if (boundCert != null && !valid)
                    {
                        ClassTrace.Trace("AddUrlAndSslCertificate", "Delete incalid cert from store: " + boundCert.SubjectName.Name + " / " + boundCert.Thumbprint);
                        HttpConfig.DeleteSslCertificate(9100, out result);
                        X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                        store.Remove(boundCert);
                        store.Close();
                    }

                    // A valid bound certificate is kept as it is and also becomes the candidate
                    // for 9101.
                    if (boundCert != null && valid)
                    {
                        ClassTrace.Trace("AddUrlAndSslCertificate", "Cert {0} is already bound to 9100. Valid until {1}",
                            boundCert.Subject, boundCert.NotAfter);
                        cert = boundCert;
                        success = true;
                    }
                    else
                    {
                        // sscg will not be used and port 9200 unbind any other certificate
                        HttpConfig.DeleteSslCertificate(9100, out result);
                        // The result text is reset after unbinding; a later failure fills it again
                        // for the final error trace.
                        result = string.Empty;

                        // A new self-signed certificate is created only when none is at hand. It
                        // is valid for 820 days, inside the window CheckExistingCertificate
                        // accepts, and lists every collected name as an alternative name.
                        if (cert == null)
                        {
                            var certGenerator = new X509CertGenerator();
                            certGenerator.ValiditySpan = new TimeSpan(820, 0, 0, 0);
                            certGenerator.SetDistinguishedNames(subjectNameFqdn, string.Empty,
                                string.Empty, string.Empty, string.Empty, string.Empty, fqdnCollection);

                            // The certificate is of type KeyStorageFlags.PersistKeySet | KeyStorageFlags.MachineKeySet
                            // KeyStorageFlags.Exportable -> reason: http://lib.ulan.ru/books/.net/HTML/3DC5A62E.htm#type-certification-sslcertificate-p2-q5-sep3
                            cert = certGenerator.CreateSelfSignedCert(X509KeyStorageFlags.MachineKeySet |
                                                                      X509KeyStorageFlags.Exportable |
                                                                      X509KeyStorageFlags.PersistKeySet);

                            // A null certificate from the generator becomes an exception, which
                            // the catch traces before the next attempt.
                            if (cert == null)
                            {
                                throw new SystemException("No certificate created");
                            }

                            // Added to the local machine personal store before it is bound by
                            // thumbprint.
                            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                            store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                            store.Add(cert);
                            store.Close();
                            ClassTrace.Trace("AddUrlAndSslCertificate", "Create TLS certificate " + cert.SubjectName.Name + " ThumbPrint: " + cert.Thumbprint + " ");
                        }

                        if (cert != null)
                        {
                            // Each binding uses a fresh application id. If binding fails, the new
                            // certificate is removed from the store and cleared, so the next
                            // attempt generates another.
                            if (!HttpConfig.SetSslCertificate(9100, Guid.NewGuid(), cert.Thumbprint, out result))
                            {
                                ClassTrace.Trace("AddUrlAndSslCertificate", "SetSslCertificate failed: Result: " + result);
                                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                                store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                                store.Remove(cert);
                                store.Close();
                                ClassTrace.Trace("AddUrlAndSslCertificate", "Certificate removed from store: " + cert.Thumbprint);

                                cert = null;
                                continue;
                            }
                            else
                            {
                                success = true;
                                ClassTrace.Trace("AddUrlAndSslCertificate", "Cert {0} newly bound to 9100. Valid until {1}",
                                    cert.Subject, cert.NotAfter);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ClassTrace.TraceException(TraceLevel.Error, e, true);
                    // The counter shows the index of the attempt that just failed.
                    ClassTrace.Trace("AddUrlAndSslCertificate", $"Try {counter}");
                }

            } while (counter++ < 3 && !success);

            // A failed 9100 pass is traced but does not stop the 9101 pass and does not change the
            // return value.
            if (!success)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "add ssl cert for 9100 failed");
                STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
            }


            // The 9101 pass starts with cert still holding the certificate that the 9100 pass
            // accepted or bound.
            counter = 0;
            success = false;
            ClassTrace.Trace("AddUrlAndSslCertificate", "Cert 9101");

            do
            {
                try
                {
                    X509Certificate2 boundCert = HttpConfig.GetSslCertificate(9101, out appId, out result);

                    bool valid;
                    boundCert = CheckExistingCertificate(fqdnCollection, boundCert, out valid);

                    if (boundCert != null && !valid)
                    {
                        ClassTrace.Trace("AddUrlAndSslCertificate", "Delete incalid cert from store: " + boundCert.SubjectName.Name + " / " + boundCert.Thumbprint);
                        HttpConfig.DeleteSslCertificate(9101, out result);
                        X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                        store.Remove(boundCert);
                        store.Close();
                    }

                    // A valid certificate already bound to 9101 is kept even if it differs from
                    // the one on 9100.
                    if (boundCert != null && valid)
                    {
                        ClassTrace.Trace("AddUrlAndSslCertificate", "Cert {0} is already bound to 9101. Valid until {1}",
                            boundCert.Subject, boundCert.NotAfter);
                        cert = boundCert;
                        success = true;
                    }
                    else
                    {
                        // sscg will not be used and port 9200 unbind any other certificate
                        HttpConfig.DeleteSslCertificate(9101, out result);
                        result = string.Empty;

                        // Reached only when the 9100 pass left no certificate.
                        if (cert == null)
                        {
                            var certGenerator = new X509CertGenerator();
                            certGenerator.ValiditySpan = new TimeSpan(820, 0, 0, 0);
                            certGenerator.SetDistinguishedNames(subjectNameFqdn, string.Empty,
                                string.Empty, string.Empty, string.Empty, string.Empty, fqdnCollection);

                            // The certificate is of type KeyStorageFlags.PersistKeySet | KeyStorageFlags.MachineKeySet
                            // KeyStorageFlags.Exportable -> reason: http://lib.ulan.ru/books/.net/HTML/3DC5A62E.htm#type-certification-sslcertificate-p2-q5-sep3
                            cert = certGenerator.CreateSelfSignedCert(X509KeyStorageFlags.MachineKeySet |
                                X509KeyStorageFlags.Exportable |
                                X509KeyStorageFlags.PersistKeySet);

                            if (cert == null)
                            {
                                throw new SystemException("No certificate created");
                            }

                            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                            store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                            store.Add(cert);
                            store.Close();
                        }

                        if (cert != null)
                        {
                            // The 9101 binding also uses a fresh application id.
                            if (!HttpConfig.SetSslCertificate(9101, Guid.NewGuid(), cert.Thumbprint, out result))
                            {
                                // The certificate that 9100 still uses stays in the store.
                                if (HttpConfig.GetSslCertificate(9100, out appId, out _)?.Thumbprint == cert.Thumbprint)
                                {
                                    // cert is cleared without removal, so the next attempt creates
                                    // a separate certificate.
                                    cert = null;
                                    continue;
                                }
                                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                                store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                                store.Remove(cert);
                                store.Close();
                                ClassTrace.Trace("AddUrlAndSslCertificate", "Certificate removed from store: " + cert.Thumbprint);

                                cert = null;
                                continue;
                            }
                            else
                            {
                                ClassTrace.Trace("AddUrlAndSslCertificate", "Cert {0} newly bound to 9101. Valid until {1}",
                                    cert.Subject, cert.NotAfter);
                                success = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ClassTrace.TraceError("AddUrlAndSslCertificate", "add ssl cert 9101 failed");
                    ClassTrace.TraceException(e, true);
                }
            } while (counter++ < 3 && !success);

            if (!success)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "add ssl cert for 9101 failed");
                STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether a bound certificate can stay. It must expire no earlier than 12 months
        /// and no later than 825 days from today, list every collected name as a subject
        /// alternative name, and not be self-signed. In every non-null case the certificate is
        /// returned, so the caller can remove it when valid is false.
        /// </summary>
        private static X509Certificate2 CheckExistingCertificate(List<string> fqdnCollection, X509Certificate2 cert, out bool valid)
        {
            if (cert == null)
            {
                valid = false;
                ClassTrace.Trace("AddUrlAndSslCertificate", "No certificate found.");
                return null;
            }

            valid = true;

            // For example, a certificate expiring in 200 days fails this lower bound, while the
            // 820-day certificates made here pass both bounds.
            if (cert.NotAfter < DateTime.Today.AddMonths(12))
            {
                valid = false;
                ClassTrace.Trace("AddUrlAndSslCertificate", "certificate " + cert.Subject + " is valid for less than 365 days");
                return cert;
            }

            if (cert.NotAfter > DateTime.Today.AddDays(825))
            {
                valid = false;
                ClassTrace.Trace("AddUrlAndSslCertificate", "certificate " + cert.Subject + " is valid for more than 825 days");
                return cert;
            }

            var san = cert.ParseSubjectAlternativeName();

            ClassTrace.Trace("AddUrlAndSslCertificate", "fqdns: " + string.Join(",", fqdnCollection) + ". Subject alternative names: " + string.Join(",", san));
            // Every collected name must appear; each missing name is traced before the result is
            // decided.
            foreach (var fqdn in fqdnCollection)
            {
                if (!san.Contains(fqdn))
                {
                    valid = false;
                    ClassTrace.Trace("AddUrlAndSslCertificate", "certificate " + cert.Subject + " does not contain subject alternative name " + fqdn);
                }
            }

            if (!valid)
            {
                return cert;
            }

            // A self-signed certificate is rejected even when all other rules pass.
            if (cert.IsSelfSigned())
            {
                ClassTrace.Trace("AddUrlAndSslCertificate", "Existing self signed certificate: " + cert.SubjectName.Name + " issuer: " + cert.IssuerName.Name + " will be replaced.");
                valid = false;
                return cert;
            }

            ClassTrace.Trace("AddUrlAndSslCertificate", "Existing certificate " + cert.SubjectName.Name + " issuer: " + cert.IssuerName.Name + " does ot fulfill all requirements");
            return cert;
        }

        /// <summary>
        /// Puts this machine's FQDN first in the list and appends the local IP from the registry,
        /// or otherwise the first non-loopback IPv4 address if it is not listed yet. The list is
        /// changed in place. The FQDN is returned for use as the subject name, with a localized
        /// name as fallback when the DNS lookup fails.
        /// </summary>
        private static string CompleteFqdnCollection(List<string> fqdnCollection)
        {
            var fqdn = string.Empty;
            try
            {
                fqdn = Dns.GetHostEntry(Environment.MachineName).HostName;
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "Cannot get FQDN of this machine: {0}", e.Message);
                fqdn = SResourceManager.Localize(SStringResources.IpPbx9);
            }

            fqdnCollection.Insert(0, fqdn);

            string localIpAddress = IpAddressHelper.GetLocalIpAddressFromRegistry();

            if (!string.IsNullOrEmpty(localIpAddress))
            {
                fqdnCollection.Add(localIpAddress);
            }
            else
            {
                var ownIp = GetOwnIpAddress();
                if (ownIp != null && !fqdnCollection.Contains(ownIp.ToString()))
                {
                    fqdnCollection.Add(ownIp.ToString());
                }
            }

            return fqdn;
        }

        // added for ipPbxInstall.exe & IIS configure
        public static void AddUrlAndSslCertificate(HttpConfiguration configurationType = HttpConfiguration.IpPbxCds, NTAccount account = null, Int32 newPort = 9201)
        {
            ClassTrace.Trace("AddUrlAndSslCertificate", "configurationType = {0}, account = {1}", configurationType, account == null ? "null" : account.Value);

            // The port is 9201 unless the configuration is management or certificate download,
            // which use newPort. Cleanup uses ConfigDataStore as base name for other
            // configurations, but the reservation below always uses ippbx.
            var port = 9201;
            var baseUrl = "ippbx";
            X509Certificate2 cert = null;

            if (configurationType == HttpConfiguration.IpPbxMgmt || configurationType == HttpConfiguration.IpPbxCertDownload)
            {
                port = newPort;
            }

            try
            {
                if (configurationType == HttpConfiguration.IpPbxMgmt || configurationType == HttpConfiguration.IpPbxCertDownload)
                {
                    CleanUp(baseUrl, port);
                }
                else
                {
                    CleanUp("ConfigDataStore", port);
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "CleanUp Failes");
                ClassTrace.TraceException(e, true);
            }


            try
            {
                string result;
                if (!HttpConfig.UrlRegister(true, baseUrl, port, out result, account))
                {
                    ClassTrace.TraceError("AddUrlAndSslCertificate", "add urlacl for {0} failed:", port);
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
                else
                {
                    ClassTrace.Trace("AddUrlAndSslCertificate", "add urlacl for {0}:", port);
                    STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("AddUrlAndSslCertificate", "add urlacl {0} failed", port);
                ClassTrace.TraceException(e, true);
            }


            // At most four attempts. Unlike the instance method, any certificate already bound to
            // the port counts as success, with no validity or name checks.
            var counter = 0;
            var success = false;

            do
            {
                try
                {
                    string result;
                    Guid appId;
                    X509Certificate2 boundCert = HttpConfig.GetSslCertificate(port, out appId, out result);

                    if (boundCert != null)
                    {
                        ClassTrace.Trace("AddUrlAndSslCertificate", "Cert {0} is already bound to {1}. Valid until {2}",
                            boundCert.Subject, port, boundCert.NotAfter);
                        success = true;
                    }
                    else
                    {
                        // sscg will not be used and port 9200 unbind any other certificate
                        HttpConfig.DeleteSslCertificate(port, out result);

                        // second check to avoid duplicates
                        if (cert != null)
                        {
                            // cert is set only by an earlier attempt whose binding failed, and
                            // that certificate is removed here before a new one is made.
                            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                            store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                            store.Remove(cert);
                            ClassTrace.Trace("AddUrlAndSslCertificate", "Certificate removed from store: " + cert.Thumbprint);
                            store.Close();
                        }

                        string fqdn = string.Empty;
                        try
                        {
                            fqdn = Dns.GetHostEntry(Environment.MachineName).HostName;
                        }
                        catch (Exception e)
                        {
                            ClassTrace.TraceError("AddUrlAndSslCertificate", "Cannot get FQDN of this machine: {0}", e.Message);
                            fqdn = SResourceManager.Localize(SStringResources.IpPbx9);
                        }

                        // The new certificate has only the FQDN as subject and no alternative name
                        // list; no validity span is set here, so the generator's default applies.
                        var certGenerator = new X509CertGenerator();
                        certGenerator.SetDistinguishedNames(fqdn, string.Empty,
                            string.Empty, string.Empty, string.Empty, string.Empty, null);

                        // The certificate is of type KeyStorageFlags.PersistKeySet | KeyStorageFlags.MachineKeySet
                        // KeyStorageFlags.Exportable -> reason: http://lib.ulan.ru/books/.net/HTML/3DC5A62E.htm#type-certification-sslcertificate-p2-q5-sep3
                        cert = certGenerator.CreateSelfSignedCert(X509KeyStorageFlags.MachineKeySet |
                            X509KeyStorageFlags.Exportable |
                            X509KeyStorageFlags.PersistKeySet);

                        ClassTrace.Trace("AddUrlAndSslCertificate", "New certificate created {0}", cert.Subject);

                        // Open the X509 "MY" store
                        X509Store myStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        myStore.Open(OpenFlags.ReadWrite);
                        myStore.Add(cert);

                        // Close the store
                        myStore.Close();

                        ClassTrace.Trace("AddUrlAndSslCertificate", "New certificate added to store {0}, thumbprint: {1}", cert.Subject, cert.Thumbprint);
   
                        // A failed binding leaves the new certificate in the store until the next
                        // attempt removes it.
                        if (!HttpConfig.SetSslCertificate(port, Guid.NewGuid(), cert.Thumbprint, out result))
                        {
                            ClassTrace.TraceError("AddUrlAndSslCertificate", "add ssl cert for {0} failed, will retry({1}):", port, counter + 1);
                            STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                        }
                        else
                        {
                            ClassTrace.Trace("AddUrlAndSslCertificate", "Cert {0} newly bound to {1}. Valid until {2}",
                                cert.Subject, port, cert.NotAfter);
                            STrace.WriteBlock(ClassTrace, TraceLevel.Error, result);
                            success = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    ClassTrace.TraceError("AddUrlAndSslCertificate", "add ssl cert {0} failed", port);
                    ClassTrace.TraceException(e, true);
                }
            } while (counter++ < 3 && !success);
        }


        /// <summary>
        /// Throws if the admin database takes part in merge replication, passing an osql command
        /// line that undoes it: for a publisher it disables merge publishing, for a subscriber it
        /// cleans up the merge subscription. No replication returns normally.
        /// </summary>
        public void CheckDBReplicationForUpdate()
        {
            String DistributerInstance, DistributerDB, SubscriberInstance, SubscriberDB;

            ReplicationType replicationType = GetReplicationInfo(out DistributerInstance, out DistributerDB, out SubscriberInstance, out SubscriberDB);
            // Flags are tested with bitwise AND, so a database that is both publisher and
            // subscriber reports the publication case.
            if (replicationType == ReplicationType.None) return;
            if ((replicationType & ReplicationType.Publication) != 0)
            {
                string commandLine = String.Format("osql -S {0} -E -Q \"EXEC sp_replicationdboption '{1}', 'merge publish', false\"",
                  DistributerInstance,
                  DistributerDB);
                throw new SBaseException(SMessageResources.DbReplicationFoundPublish, commandLine);
            }
            else if ((replicationType & ReplicationType.Subscriber) != 0)
            {
                string commandLine = String.Format("osql -S {0} -E -d {1} -Q \"EXEC sp_mergesubscription_cleanup '{2}', '{3}', 'ippbx_merge_publ'\"",
                    SubscriberInstance,
                    SubscriberDB,
                    DistributerInstance,
                    DistributerDB);
                throw new SBaseException(SMessageResources.DbReplicationFoundSubscriber, commandLine);
            }
        }

        /// <summary>
        /// Probes three replication procedures through the admin connection. Each probe swallows
        /// its own errors, so only a SqlException from opening the connection escapes, wrapped in
        /// UserDbException. The out strings start empty and are filled by the probes, later probes
        /// overwriting earlier values.
        /// </summary>
        public ReplicationType GetReplicationInfo(out String DistributerInstance, out String DistributerDB, out String SubscriberInstance, out String SubscriberDB)
        {
            SqlConnection conn = new SqlConnection(AdminCDSConnection.ConnectionString(false, false));
            ReplicationType retValue = ReplicationType.None;

            SqlCommand publicationCommand = new SqlCommand();
            publicationCommand.Connection = conn;
            publicationCommand.CommandType = CommandType.StoredProcedure;
            publicationCommand.CommandText = "sp_helpmergepublication";

            SqlCommand mergeSubscriptionCommand = new SqlCommand();
            mergeSubscriptionCommand.Connection = conn;
            mergeSubscriptionCommand.CommandType = CommandType.StoredProcedure;
            mergeSubscriptionCommand.CommandText = "sp_MSenumsubscriptions";

            SqlCommand subscriptionCommand = new SqlCommand();
            subscriptionCommand.Connection = conn;
            subscriptionCommand.CommandType = CommandType.StoredProcedure;
            subscriptionCommand.CommandText = "sp_helpmergesubscription";

            SubscriberInstance = string.Empty;
            SubscriberDB = string.Empty;
            DistributerInstance = string.Empty;
            DistributerDB = string.Empty;

            try
            {
                conn.Open();
                try
                {
                    try
                    {
                        // Any row from sp_helpmergepublication marks the database as a publisher;
                        // instance and database then come from the admin connection itself.
                        SqlDataReader sr = publicationCommand.ExecuteReader(CommandBehavior.Default);

                        while (sr.Read())
                        {
                            retValue |= ReplicationType.Publication;
                            DistributerInstance = AdminCDSConnection.DBInstance;
                            DistributerDB = AdminCDSConnection.DBName;

                            // A local instance written as .\NAME is made explicit for the command
                            // line; for example, .\SQL becomes HOST\SQL on machine HOST.
                            if (DistributerInstance.StartsWith("."))
                                DistributerInstance = Environment.MachineName + DistributerInstance.Substring(1);
                            SubscriberInstance = "";
                            SubscriberDB = "";
                        }
                        sr.Close();
                    }
                    catch { }

                    // check subscriptions via sp_MSenumsubscriptions
                    try
                    {
                        SqlDataReader sr = mergeSubscriptionCommand.ExecuteReader(CommandBehavior.Default);
                        // Only the first subscription row is read, and publisher and subscriber
                        // details come from its columns.
                        if (sr.HasRows)
                        {
                            retValue |= ReplicationType.Subscriber;
                            sr.Read();
                            SubscriberInstance = AdminCDSConnection.DBInstance;
                            if (SubscriberInstance.StartsWith("."))
                                SubscriberInstance = Environment.MachineName + SubscriberInstance.Substring(1);
                            SubscriberDB = sr.GetString(sr.GetOrdinal("subscriber_db"));
                            DistributerInstance = sr.GetString(sr.GetOrdinal("publisher"));
                            DistributerDB = sr.GetString(sr.GetOrdinal("publisher_db"));
                        }
                        sr.Close();
                    }
                    catch { }

                    if ((retValue | ReplicationType.Publication) > 0)
                    {
                        // now check sp_helpmergesubscription
                        try
                        {
                            // When sp_helpmergesubscription returns rows, it overwrites publisher
                            // and subscriber values from the earlier probes.
                            SqlDataReader sr = subscriptionCommand.ExecuteReader(CommandBehavior.Default);
                            if (sr.HasRows)
                            {
                                sr.Read();
                                DistributerInstance = sr.GetString(sr.GetOrdinal("publisher"));
                                SubscriberInstance = sr.GetString(sr.GetOrdinal("subscriber"));
                                SubscriberDB = sr.GetString(sr.GetOrdinal("subscriber_db"));
                            }
                            sr.Close();
                        }
                        catch { }
                    }

                    return retValue;
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is wrapped; other exception types pass through unchanged.
                throw new UserDbException(ex);
            }
        }

        public static String CurrentUserName
        {
            get
            {
                try
                {
                    return string.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                }
                catch
                {
                    return string.Format("{0}\\{1}", Environment.MachineName, Environment.UserName);
                }
            }
        }

        public Int32 MirgrateAllNameKeyLists()
        {
            return 0;
        }

        /// <summary>
        /// Create content of ADLDS (ADAM) Configurationfile for Velvodex Global Adressbook
        /// and return it as string array to be written to a text file.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="serviceDescription"></param>
        public string[] GetAdLdsConfigFileContent(String serviceName, String serviceDescription)
        {
            // The SSL port and the partition DN come from global config with 636 and the default
            // DN as fallbacks; the plain LDAP port is always 389, which ConfigureAdLds connects
            // to.
            var dmGlobalConfig = new DMGlobalConfig(m_CDSDBConnection.ConnectionString(false));
            var lastCustomerModifiedPort = (Int32)dmGlobalConfig.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection,
                    AdLdsKeyPort, DefaultPortLdaps, true);
            
            var baseDn = (String)dmGlobalConfig.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection,
                    AdLdsKeyDn, AdLdsValueDn, true);


            // Configuration files properties
            // https://msdn.microsoft.com/de-de/library/aa762264(v=vs.85).aspx
            return new[]
            {
                "[ADAMInstall]",
                "InstallType=Unique",
                "InstanceName=" + serviceName,
                "InstanceDescription=" + serviceDescription,
                // no SSL
                $"LocalLDAPPortToListenOn={DefaultPortLdap}",
                // with SSL
                $"LocalSSLPortToListenOn={lastCustomerModifiedPort}",
                "NewApplicationPartitionToCreate=\"" + baseDn + "\"",
                "DataFilesPath=C:\\Program Files\\Microsoft ADAM\\VelvodexGlobalPhonebook\\data",
                "LogFilesPath=C:\\Program Files\\Microsoft ADAM\\VelvodexGlobalPhonebook\\data",
                // MIG-898 only import basic schemata, remove ms-ADAM-Schemas, ms-exchange, ms-fax, ms-intl-pre, ms-mail-enabled, MS-Schema-V2, ms-sms, ms-ui-userconfiguration
                "ImportLDIFFiles=\"ms-inetorgperson.ldf\" \"ms-user.ldf\""
            };
        }

        /// <summary>
        /// Prepares the AD LDS instance for usage as the Velvodex Global Adressbook
        /// </summary>
        /// <param name="ldapServiceName"></param>
        public bool ConfigureVelvodexGlobalPhonebook(string ldapServiceName)
        {
            if (!ConfigureAdLds())
            {
                ClassTrace.TraceError("ConfigureVelvodexGlobalPhonebook", "Could not configure AdLds");
                return false;
            }

            if (!LdapsEnforcer.ForceLdapSecRegistrySettings(ldapServiceName))
            {
                ClassTrace.TraceError("ConfigureVelvodexGlobalPhonebook", "Could not update LDAP registry settings");
                return false;
            }

            if (!LdapsEnforcer.UseAutoGeneratedCertificate(ldapServiceName))
            {
                // nothing to do
                return true;
            }

            if (string.IsNullOrWhiteSpace(LdapsEnforcer.VerifyOrUpdateLdapSecCertificate(ldapServiceName)))
            {
                ClassTrace.TraceError("ConfigureVelvodexGlobalPhonebook", "Could not create LDAPS certificate");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the administrator and reader users in the local AD LDS instance as the running
        /// Windows account, over a signed and sealed connection. Stored DES-encrypted passwords are
        /// reused; otherwise fresh 20-character ones are generated. A new password is stored only
        /// after its user was created with password and role. Any exception returns false.
        /// </summary>
        private bool ConfigureAdLds()
        {
            try
            {
                ClassTrace.TraceVerbose("ConfigureVelvodexGlobalPhonebook");

                var crypter = new SCrypt();
                var generatedAdministratorPassword = SRandomPassword.Generate(20);
                var generatedReaderPassword = SRandomPassword.Generate(20);

                // read registry
                var dmGlobalConfig = new DMGlobalConfig(m_CDSDBConnection.ConnectionString(false));
                //  Note: Is called only during setup. So the CDS config already applied - hence ADL config updated
                var dn = (String)dmGlobalConfig.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyDn, AdLdsValueDn, true);
                var adminPwd = (Byte[])dmGlobalConfig.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyAdminPassword);
                var readerPwd = (Byte[])dmGlobalConfig.ReadGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyReaderPassword);

                // A stored password takes precedence over the generated one.
                var adminPassword = adminPwd != null ? crypter.DecryptDES(adminPwd) : generatedAdministratorPassword;
                var readerPassword = readerPwd != null ? crypter.DecryptDES(readerPwd) : generatedReaderPassword;

                var authenticationTypes = AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing;
                // Connects to localhost on port 389 with the stored or default DN appended to the
                // path.
                var ldapserver = $"localhost:{DefaultPortLdap}";
                var ldapBasePath = "LDAP://" + ldapserver + "/" + dn;
                ClassTrace.TraceVerbose("ConfigureVelvodexGlobalPhonebook", "Ldap path: {0}", ldapBasePath);
                ClassTrace.TraceInfo("ConfigureVelvodexGlobalPhonebook", "Running as " + WindowsIdentity.GetCurrent().Name
                    + ", Connecting to " + ldapBasePath);
                // With null user and password and Secure authentication, the bind uses the current
                // Windows identity.
                using (var rootEntry = new DirectoryEntry(ldapBasePath, null, null, authenticationTypes))
                {
                    // must be called at least once
                    rootEntry.RefreshCache();

                    // Defaule user
                    var rolePath = "LDAP://" + ldapserver + "/CN=Administrators,CN=Roles," + dn;
                    // A failed creation, for example of a user that already exists, returns false
                    // here without throwing, and the reader is still attempted.
                    if (CreateAdLdsUserWithPasswordAndRole(rootEntry, DefaultPortLdap, AdLdsAdministratorName, adminPassword, rolePath)
                        && adminPwd == null)
                    {
                        // write encrypted admin (default) password
                        dmGlobalConfig.WriteGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyAdminPassword, crypter.EncryptDES(adminPassword));
                    }

                    // Readonly user
                    rolePath = "LDAP://" + ldapserver + "/CN=Readers,CN=Roles," + dn;
                    if (CreateAdLdsUserWithPasswordAndRole(rootEntry, DefaultPortLdap, AdLdsReaderName, readerPassword, rolePath)
                        && readerPwd == null)
                    {
                        // write encrypted reader (default) password
                        dmGlobalConfig.WriteGlobalConfigItem(AdLdsSection, AdLdsSubSection, AdLdsKeyReaderPassword, crypter.EncryptDES(readerPassword));
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("ConfigureVelvodexGlobalPhonebook", $"Excepted HRes={e.HResult}, Inner={e.InnerException}");
                ClassTrace.TraceException(e, true);
                return false;
            }
        }

        /// <summary>
        /// Creates the user, sets its password over the given port, then enables the account with a
        /// non-expiring password and adds it to the role. Any failed step returns false, and the
        /// using block disposes the entry.
        /// </summary>
        bool CreateAdLdsUserWithPasswordAndRole(DirectoryEntry rootDirectory,
            Int32 port, String userName, String password, String roleDn)
        {
            if (rootDirectory == null)
            {
                ClassTrace.TraceError("CreateAdLdsUserWithPasswordAndRole", "Failed, because the rootDirectory is null.");
                return false;
            }

            ClassTrace.TraceVerbose("CreateAdLdsUserWithPasswordAndRole", "Create: " + userName);
            using (var userDirectoryEntry = CreateAdLdsUser(rootDirectory, userName))
            {
                if (userDirectoryEntry == null)
                {
                    return false;
                }

                // Change password
                if (!SetAdLdsUserPassword(userDirectoryEntry, password, port))
                {
                    return false;
                }


                // Fist Password then enabling. Else it will not work
                // Set 'Password does not expire' flag
                userDirectoryEntry.Properties["msDS-UserAccountDisabled"].Value = false; // Enable account
                userDirectoryEntry.Properties["msDS-UserDontExpirePassword"].Value = true; // Disable password expiration
                // Both account flags are written in one commit after the password is set.
                userDirectoryEntry.CommitChanges();


                //Assign Role
                return SetAdLdsUserRole(roleDn, userDirectoryEntry);

            }
        }

        /// <summary>
        /// Adds a user object CN=username with a display name under the given entry. On failure the
        /// partly created entry is disposed and null is returned, so the caller owns and must
        /// dispose a non-null result.
        /// </summary>
        private DirectoryEntry CreateAdLdsUser(DirectoryEntry userDirectory, String username)
        {
            if (userDirectory == null)
            {
                ClassTrace.TraceError("CreateAdLdsUser", "The userDirectory is null.");
                return null;
            }

            DirectoryEntry userEntry = null;
            try
            {
                userEntry = userDirectory.Children.Add("CN=" + username, "user");
                userEntry.Properties["displayName"].Add(username);
                userEntry.CommitChanges();

                ClassTrace.TraceVerbose("CreateAdLdsUser", "Success: Create succeeded.");
                ClassTrace.TraceVerbose("CreateAdLdsUser", "Name:    {0}", userEntry.Name);

                // must be called at least once
                userEntry.RefreshCache();
                return userEntry;
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("CreateAdLdsUser", "Adding user {0} failed.", username);
                ClassTrace.TraceException(e);

                // Dispose not disposed user
                userEntry?.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Sets the password through ADSI invokes: SetOption selects the port and clear-text
        /// encoding, then SetPassword applies it. Errors return false.
        /// </summary>
        private bool SetAdLdsUserPassword(DirectoryEntry userObject, String password, Int32 port)
        {
            if (userObject == null)
            {
                ClassTrace.TraceError("SetAdLdsUserPassword", "The userObject is null.");
                return false;
            }

            try
            {
                userObject.Invoke("SetOption", ADS_OPTION_PASSWORD_PORTNUMBER, port); // Password port for LDS instance
                userObject.Invoke("SetOption", ADS_OPTION_PASSWORD_METHOD, ADS_PASSWORD_ENCODE_CLEAR); // Password is sent in cleartext
                userObject.Invoke("SetPassword", password);
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("SetAdLdsUserPassword", "Setting password failed.");
                ClassTrace.TraceException(e);
                return false;
            }

            ClassTrace.TraceVerbose("SetAdLdsUserPassword", "Success: Password set succeeded.");
            ClassTrace.TraceVerbose("SetAdLdsUserPassword", "Name:    {0}", userObject.Name);

            // Reloads the cached properties after the password change.
            userObject.RefreshCache();

            return true;
        }

        /// <summary>
        /// Opens the role entry with the process's default credentials.
        /// </summary>
        private bool SetAdLdsUserRole(string roleDn, DirectoryEntry userObj)
        {
            try
            {
                using (var roleObject = new DirectoryEntry(roleDn))
                {
                    roleObject.RefreshCache();
                    // Adds the user's distinguishedName to the role's member list and commits it.
                    roleObject.Properties["member"].Add(userObj.Properties["distinguishedName"].Value);
                    roleObject.CommitChanges();

                    return true;
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceError("SetAdLdsUserRole", "Setting user role failed.");
                ClassTrace.TraceException(e);

                return false;
            }
        }

        internal static IPAddress GetOwnIpAddress()
        {
            // Get first ipaddress of local maschine
            IPAddress ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork && address.ToString() != "127.0.0.1");

            if (ipAddress == null)
            {
                ClassTrace.TraceError("GetIP", "No IpAddress found for identification at RC");
            }
            else
            {
                ClassTrace.TraceVerbose("GetIP", string.Format("{0} selected for identification at RC", ipAddress));
            }

            return ipAddress;
        }

        /// <summary>
        /// Traces the innermost exception. A ValidationException logs its message and validation
        /// error, and because it is not an SBaseException it also logs its plain message. An
        /// SBaseException logs its summary, and every case ends with the full exception trace.
        /// </summary>
        public static void TraceException(Exception ex, string method)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            if (ex is ValidationException)
            {
                ValidationException validationException = (ValidationException)ex;
                ClassTrace.TraceError(method, "Failed: " + validationException.Message);
                ClassTrace.TraceError(method, "ValidationResult: " + validationException.ValidationResult.ErrorMessage);
            }
            if (ex is SBaseException)
            {
                SBaseException sBaseException = (SBaseException)ex;
                ClassTrace.TraceError(method, "Failed: " + sBaseException.MessageSummary);
            }
            else
            {
                ClassTrace.TraceError(method, "Failed: " + ex.Message);
            }
            ClassTrace.TraceException(ex, true);
        }



        /// <summary>
        /// Writes CDS/STS/T2A_ plus the display name for every admin profile: the given value for
        /// profiles holding the IpPbxAdminExMgmt role, and 0 for all others.
        /// </summary>
        public static void SetTwoFactorAuthenticationRequiredForAllAdminProfiles(string connectionString, bool value)
        {
            var userDataAdapter = new UserDataAdapter(connectionString);
            var config = new DMGlobalConfig(connectionString);

            var adminProfiles = userDataAdapter.GetAdministratorProfiles(true);
            foreach (var adminProfile in adminProfiles)
            {
                if (adminProfile.AdminProfileEntries.Any(x => x.APIRoleName == BuildInRoles.IpPbxAdminExMgmt.ToString()))
                {
                    config.WriteGlobalConfigItem("CDS", "STS", "T2A_" + adminProfile.DisplayName, value ? 1 : 0);
                }
                else
                {
                    config.WriteGlobalConfigItem("CDS", "STS", "T2A_" + adminProfile.DisplayName, 0);
                }
            }
        }

        /// <summary>
        /// Returns true if any profile without that role has its T2A_ flag above 0. All such
        /// profiles are read so that each one is traced.
        /// </summary>
        public static bool GetTwoFactorAuthenticationRequiredForNonAdminProfiles(string connectionString)
        {
            var userDataAdapter = new UserDataAdapter(connectionString);
            var config = new DMGlobalConfig(connectionString);

            var result = false;
            var adminProfiles = userDataAdapter.GetAdministratorProfiles(true);
            foreach (var adminProfile in adminProfiles.Where(adminProfile => adminProfile.AdminProfileEntries.All(x => x.APIRoleName != BuildInRoles.IpPbxAdminExMgmt.ToString())))
            {
                // A missing flag reads as 0.
                var twoFactorRequired = (int)config.ReadGlobalConfigItem("CDS", "STS", $"T2A_{adminProfile.DisplayName}", 0, false);
                ClassTrace.Trace("AdminProfileEnabledMap", $"{adminProfile.DisplayName}{adminProfile.AdminProfileID}:\t{twoFactorRequired > 0}");
                result = result || twoFactorRequired > 0;
            }
            return result;
        }
    }
}
