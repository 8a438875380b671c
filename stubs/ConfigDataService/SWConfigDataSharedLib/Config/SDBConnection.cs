// Stand-in for the CDS shared library's database connection: its settings live in the registry
// (encrypted with the key the caller names) and its database jobs run against SQL Server through
// SqlClient, values passed as parameters. The connect timeout is the application setting
// SqlConnectTimeout (seconds, default 15).
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataSharedLib.Globalization;
using SWConfigDataSharedLib.Security;

namespace SWConfigDataSharedLib.Config
{
    public class SDBConnection
    {
        public enum ConnectionType
        {
            Undefined,
            IpPbx,
            Reporting
        }

        private readonly SqlConnectionStringBuilder builder;

        public SDBConnection(string connectionString)
        {
            this.builder = new SqlConnectionStringBuilder(connectionString);
        }

        public static int ConnectTimeout { get; set; } = int.TryParse(ConfigurationManager.AppSettings["SqlConnectTimeout"], out var seconds) ? seconds : 15;

        /// <summary>
        /// HKLM key holding the connection values.
        /// </summary>
        public static string RegistryKeyPath =>
            "Software\\" + SResourceManager.Localize(SStringResources.CompanyName) + "\\ConfigDataStore\\CurrentVersion\\Options";

        public string DBInstance
        {
            get { return this.builder.DataSource; }
            set { this.builder.DataSource = value; }
        }

        public string DBName
        {
            get { return this.builder.InitialCatalog; }
            set { this.builder.InitialCatalog = value; }
        }

        public string UserName
        {
            get { return this.builder.UserID; }
            set { this.builder.UserID = value ?? string.Empty; }
        }

        /// <summary>
        /// Null when no password is set.
        /// </summary>
        public string Password
        {
            get { return string.IsNullOrEmpty(this.builder.Password) ? null : this.builder.Password; }
            set { this.builder.Password = value ?? string.Empty; }
        }

        public bool IntegratedSecurity
        {
            get { return this.builder.IntegratedSecurity; }
            set { this.builder.IntegratedSecurity = value; }
        }

        public string ConnectionString(bool pooling)
        {
            return this.ConnectionString(pooling, false);
        }

        /// <summary>
        /// The connection string with the configured connect timeout; masterDatabase connects to
        /// the server's master database instead of this database.
        /// </summary>
        public string ConnectionString(bool pooling, bool masterDatabase)
        {
            var result = new SqlConnectionStringBuilder(this.builder.ConnectionString) { Pooling = pooling, ConnectTimeout = ConnectTimeout };
            if (masterDatabase)
            {
                result.InitialCatalog = "master";
            }
            return result.ConnectionString;
        }

        public static string ForTracing(string connectionString)
        {
            var result = new SqlConnectionStringBuilder(connectionString);
            if (!string.IsNullOrEmpty(result.Password))
            {
                result.Password = "*****";
            }
            return result.ConnectionString;
        }

        public static SDBConnection FromRegistry(string key, ConnectionType connectionType)
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
            {
                var data = registryKey?.GetValue(ValueName(connectionType)) as byte[];
                if (data == null)
                {
                    throw new SConfigException(string.Format("No {0} database configuration found in the registry", connectionType));
                }
                return new SDBConnection(new SCrypt(key).DecryptDES(data));
            }
        }

        public void WriteToRegistry(string key)
        {
            this.WriteToRegistry(key, ConnectionType.IpPbx);
        }

        public void WriteToRegistry(string key, ConnectionType connectionType)
        {
            this.WriteToRegistry(key, ValueName(connectionType));
        }

        public void WriteToRegistry(string key, string valueName)
        {
            using (var registryKey = Registry.LocalMachine.CreateSubKey(RegistryKeyPath))
            {
                registryKey.SetValue(valueName, new SCrypt(key).EncryptDES(this.builder.ConnectionString), RegistryValueKind.Binary);
            }
        }

        private static string ValueName(ConnectionType connectionType)
        {
            return connectionType == ConnectionType.Reporting ? "DBReportingData" : "DBData";
        }

        public bool TestConnection(bool masterDatabase, out string output)
        {
            try
            {
                using (var connection = new SqlConnection(this.ConnectionString(false, masterDatabase)))
                {
                    connection.Open();
                    output = string.Format("Connected to {0} ({1})", this.DBInstance, connection.Database);
                    return true;
                }
            }
            catch (Exception e) when (e is SqlException || e is InvalidOperationException)
            {
                output = e.Message;
                return false;
            }
        }

        public bool Exist
        {
            get { return this.Scalar(true, "SELECT DB_ID(@name)") != null; }
        }

        public ConnectionType GetDatabaseType()
        {
            if (this.Scalar(false, "SELECT OBJECT_ID(N'dbo.SchemaVersion')") == null)
            {
                return ConnectionType.Undefined;
            }
            return this.Scalar(false, "SELECT OBJECT_ID(N'dbo.RedialItems')") != null ? ConnectionType.IpPbx : ConnectionType.Reporting;
        }

        /// <summary>
        /// The latest version in dbo.SchemaVersion, 0 when there is none.
        /// </summary>
        public int SchemaVersion
        {
            get
            {
                var version = this.Scalar(false, "IF OBJECT_ID(N'dbo.SchemaVersion') IS NOT NULL SELECT TOP 1 Version FROM dbo.SchemaVersion ORDER BY DateTime DESC");
                return version == null ? 0 : Convert.ToInt32(version);
            }
        }

        /// <summary>
        /// The version of the data-tier application registered for this database, 0.0 when none is.
        /// </summary>
        public Version GetCurrentDacPackVersion()
        {
            var version = this.Scalar(true, "SELECT TOP 1 type_version FROM msdb.dbo.sysdac_instances WHERE instance_name = @name ORDER BY date_created DESC");
            return version == null ? new Version(0, 0) : Version.Parse(version.ToString());
        }

        public bool IsReadCommittedSnapshotOn()
        {
            return Convert.ToBoolean(this.Scalar(true, "SELECT is_read_committed_snapshot_on FROM sys.databases WHERE name = @name"));
        }

        public void SetDatabaseOption(string option, bool on)
        {
            if (!Regex.IsMatch(option, "^[A-Z_]+$"))
            {
                throw new SArgumentException("Not a database option: " + option);
            }
            this.Scalar(true, "DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@name) + N' SET " + option + " ' + @state; EXEC (@sql)",
                "@state", on ? "ON" : "OFF");
        }

        public void SetDatabaseCompatibilityLevel()
        {
            this.Scalar(true, "DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@name) + N' SET COMPATIBILITY_LEVEL = ' + " +
                "CONVERT(nvarchar(10), CONVERT(int, SERVERPROPERTY('ProductMajorVersion')) * 10); EXEC (@sql)");
        }

        /// <summary>
        /// True when this connection's own login can open the database and read and write its data.
        /// </summary>
        public bool HasProductionAccess()
        {
            try
            {
                return Convert.ToInt32(this.Scalar(false, "SELECT IS_ROLEMEMBER('db_datareader') & IS_ROLEMEMBER('db_datawriter')")) == 1;
            }
            catch (SBaseException)
            {
                return false;
            }
        }

        public void CreateLogin(string userName, string password)
        {
            this.Scalar(true, "DECLARE @sql nvarchar(max) = N'CREATE LOGIN ' + QUOTENAME(@login) + N' WITH PASSWORD = ' + QUOTENAME(@password, '''') + N', CHECK_POLICY = OFF'; EXEC (@sql)",
                "@login", userName, "@password", password);
        }

        /// <summary>
        /// Makes the login a user of this database that reads, writes and executes.
        /// </summary>
        public void GrantAccess(string userName, bool revokeBefore)
        {
            this.GrantRoles(userName, revokeBefore, true, "db_datareader", "db_datawriter");
        }

        public void GrantMaintenanceAccess(string userName, bool revokeBefore)
        {
            this.GrantRoles(userName, revokeBefore, false, "db_datareader", "db_backupoperator");
        }

        public void CheckUserRoles(string userName)
        {
            this.GrantRoles(userName, false, true, "db_datareader", "db_datawriter");
        }

        private void GrantRoles(string userName, bool revokeBefore, bool execute, params string[] roles)
        {
            var sql = "DECLARE @sql nvarchar(max); " +
                "IF @revoke = 1 AND USER_ID(@login) IS NOT NULL BEGIN SET @sql = N'DROP USER ' + QUOTENAME(@login); EXEC (@sql); END; " +
                "IF USER_ID(@login) IS NULL BEGIN SET @sql = N'CREATE USER ' + QUOTENAME(@login) + N' FOR LOGIN ' + QUOTENAME(@login); EXEC (@sql); END; ";
            foreach (var role in roles)
            {
                sql += "SET @sql = N'ALTER ROLE " + role + " ADD MEMBER ' + QUOTENAME(@login); EXEC (@sql); ";
            }
            if (execute)
            {
                sql += "SET @sql = N'GRANT EXECUTE TO ' + QUOTENAME(@login); EXEC (@sql); ";
            }
            this.Scalar(false, sql, "@login", userName, "@revoke", revokeBefore);
        }

        /// <summary>
        /// Runs one statement with @name bound to this database's name and the given name/value
        /// pairs; returns its first value, null for none or NULL. SQL errors become UserDbException.
        /// </summary>
        private object Scalar(bool masterDatabase, string sql, params object[] parameters)
        {
            try
            {
                using (var connection = new SqlConnection(this.ConnectionString(false, masterDatabase)))
                using (var command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("@name", this.DBName);
                    for (var i = 0; i < parameters.Length; i += 2)
                    {
                        command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                    }
                    connection.Open();
                    var result = command.ExecuteScalar();
                    return result == DBNull.Value ? null : result;
                }
            }
            catch (SqlException e)
            {
                throw new UserDbException(e);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is SDBConnection other
                && string.Equals(this.DBInstance, other.DBInstance, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.DBName, other.DBName, StringComparison.OrdinalIgnoreCase)
                && this.UserName == other.UserName && this.Password == other.Password && this.IntegratedSecurity == other.IntegratedSecurity;
        }

        public override int GetHashCode()
        {
            return (this.DBInstance ?? string.Empty).ToLowerInvariant().GetHashCode() ^ (this.DBName ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return ForTracing(this.builder.ConnectionString);
        }
    }
}
