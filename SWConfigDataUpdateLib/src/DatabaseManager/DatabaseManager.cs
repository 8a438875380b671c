using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Dac;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataSharedLib.Tracing;

namespace SWConfigDataUpdateLib.DatabaseManager
{
    /// <summary>
    /// Database jobs against SQL Server: create, deploy a dacpac, initial data, backup, restore and
    /// running scripts or statements. Names and files are passed as parameters; SQL errors are
    /// thrown as UserDbException.
    /// </summary>
    public class DatabaseManager
    {
        /// <summary>
        /// Script with the initial data of a new database, expected beside this assembly.
        /// </summary>
        public const string InitDataScript = "IpPbx.Database.InitData.sql";

        static STraceInfo ClassTrace = new STraceInfo(TraceModules.CDS, typeof(DatabaseManager));

        /// <summary>
        /// Creates the database (connectionString points at master).
        /// </summary>
        public void createNewDatabase(string connectionString, string databaseName)
        {
            ClassTrace.TraceInfo("createNewDatabase", "{0}", databaseName);
            Execute(connectionString, "DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC (@sql)", 0, "@name", databaseName);
        }

        /// <summary>
        /// Deploys the dacpac to the database (creating or upgrading it) and registers it as a
        /// data-tier application, so its version can be read back.
        /// </summary>
        public void DeployDacPackage(string connectionString, string dacpacPath, string databaseName, IDictionary<string, string> sqlCommandVariables, bool blockOnPossibleDataLoss)
        {
            ClassTrace.TraceInfo("DeployDacPackage", "{0} -> {1}", dacpacPath, databaseName);
            var options = new DacDeployOptions
            {
                BlockOnPossibleDataLoss = blockOnPossibleDataLoss,
                RegisterDataTierApplication = true,
                BlockWhenDriftDetected = false
            };
            if (sqlCommandVariables != null)
            {
                foreach (var variable in sqlCommandVariables)
                {
                    options.SqlCommandVariableValues[variable.Key] = variable.Value;
                }
            }
            using (var package = DacPackage.Load(dacpacPath, DacSchemaModelStorageType.Memory, FileAccess.Read))
            {
                var services = new DacServices(connectionString);
                services.Message += (sender, e) => ClassTrace.TraceVerbose("DeployDacPackage", "{0}", e.Message);
                services.Deploy(package, databaseName, true, options);
            }
        }

        /// <summary>
        /// Runs the initial data script beside this assembly; without it there is nothing to do.
        /// </summary>
        public void InitData(string connectionString)
        {
            var script = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), InitDataScript);
            if (!File.Exists(script))
            {
                ClassTrace.TraceWarning("InitData", "{0} not found, no initial data written", script);
                return;
            }
            executeSQLScript(connectionString, File.ReadAllText(script));
        }

        /// <summary>
        /// Full backup of the database into the file (connectionString points at master).
        /// </summary>
        public void backupDataBase(string connectionString, string databaseName, string fileName)
        {
            ClassTrace.TraceInfo("backupDataBase", "{0} -> {1}", databaseName, fileName);
            Execute(connectionString, "BACKUP DATABASE @name TO DISK = @file WITH INIT", 0, "@name", databaseName, "@file", fileName);
        }

        /// <summary>
        /// Restores the database from the file, replacing an existing one whose connections are
        /// closed first (connectionString points at master).
        /// </summary>
        public void restoreDataBase(string connectionString, string databaseName, string fileName)
        {
            ClassTrace.TraceInfo("restoreDataBase", "{0} <- {1}", databaseName, fileName);
            Execute(connectionString,
                "IF DB_ID(@name) IS NOT NULL BEGIN DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@name) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE'; EXEC (@sql); END; " +
                "RESTORE DATABASE @name FROM DISK = @file WITH REPLACE; " +
                "DECLARE @multi nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@name) + N' SET MULTI_USER'; EXEC (@multi)",
                0, "@name", databaseName, "@file", fileName);
        }

        /// <summary>
        /// Runs a script whose batches are separated by GO lines.
        /// </summary>
        public void executeSQLScript(string connectionString, string script)
        {
            var batches = Regex.Split(script, @"^\s*GO\s*(?:--.*)?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            executeSQLCommand(connectionString, batches, false);
        }

        /// <summary>
        /// Runs the statements one after the other, in one transaction when useTransaction.
        /// </summary>
        public void executeSQLCommand(string connectionString, string[] statements, bool useTransaction)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    var transaction = useTransaction ? connection.BeginTransaction() : null;
                    foreach (var statement in statements)
                    {
                        if (string.IsNullOrWhiteSpace(statement))
                        {
                            continue;
                        }
                        using (var command = new SqlCommand(statement, connection, transaction) { CommandTimeout = 0 })
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction?.Commit();
                }
            }
            catch (SqlException e)
            {
                throw new UserDbException(e);
            }
        }

        private static void Execute(string connectionString, string sql, int timeout, params string[] parameters)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString))
                using (var command = new SqlCommand(sql, connection) { CommandTimeout = timeout })
                {
                    for (var i = 0; i < parameters.Length; i += 2)
                    {
                        command.Parameters.AddWithValue(parameters[i], parameters[i + 1]);
                    }
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException e)
            {
                throw new UserDbException(e);
            }
        }
    }
}
