using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using IpPbxConfigUtility;
using IpPbxConfigurationEngine;
using RJH.CommandLineHelper;
using SWConfigDataClientLib;
using SWConfigDataSharedLib.Config;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataUpdateLib.UpdateDACFx;

namespace IpPbxConfig
{
    /// <summary>
    /// The IpPbx configuration tool: parses the switches into <see cref="CommandLineParameters"/>
    /// and runs what they ask for.
    /// </summary>
    ///
    public static class Program
    {
        /// <summary>
        /// Entry point. Returns an <see cref="ExitCode"/>.
        /// </summary>
        ///
        public static int Main(string[] args)
        {
            // Elevation is read from the thread's principal, which is the process's Windows identity.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            Assembly assembly = Assembly.GetExecutingAssembly();
            Console.Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title + " " + assembly.GetName().Version;

            CommandLineParameters parameters = new CommandLineParameters();
            Parser parser = new Parser(args, parameters);
            if (!parser.Parse() || parameters.ShowHelp || args.Length == 0)
            {
                if (parser.Error != null)
                {
                    Console.WriteLine(parser.Error);
                }
                CommandLineParameters.PrintHelp(parser);
                return (int)(parser.Error == null ? ExitCode.Success : ExitCode.InvalidArguments);
            }

            SwitchInfo elevationRequired = parser.Switches.FirstOrDefault(s => s.IsSet && s.Attribute == SwitchAttribute.ElevationRequired);
            if (elevationRequired != null && !IsElevated())
            {
                Console.Error.WriteLine("Administrator rights are required to use {0} in an elevated command prompt!",
                    elevationRequired.Description.Split('\t')[0]);
                return (int)ExitCode.NotElevated;
            }

            try
            {
                IpPbxServiceControllerExtensions.GenerateConsoleOutput = true;
                if (parameters.DebugOutput)
                {
                    // The trace of the database setup (its warnings and errors) goes to the console.
                    System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(true));
                }
                if (parameters.ServiceStop)
                {
                    new IpPbxServices().Stop(false);
                }
                if (parameters.ConfigureIpPbxDB)
                {
                    ConfigureDatabase(parameters, SDBConnection.ConnectionType.IpPbx,
                        parameters.InstanceIpPbx, parameters.DatabaseIpPbx, parameters.UserIpPbx, parameters.PasswordIpPbx);
                }
                if (parameters.ConfigureReportDB)
                {
                    ConfigureDatabase(parameters, SDBConnection.ConnectionType.Reporting,
                        parameters.InstanceReport, parameters.DatabaseReport, parameters.UserReport, parameters.PasswordReport);
                }
                if (parameters.RestoreDatabase)
                {
                    RestoreDatabase(parameters.BackupFile);
                }
                if (parameters.BackupDatabase)
                {
                    BackupDatabase(parameters.BackupFile);
                }
                if (parameters.ConfigureSecurity)
                {
                    new Setup().CheckDBSecurity();
                    Console.WriteLine("Database security checked.");
                }
                if (parameters.UploadVendorPckgs)
                {
                    new Setup().UploadVendorPackages(new LibManager());
                }
                if (parameters.TestIpPbxDB)
                {
                    TestConnection(SDBConnection.ConnectionType.IpPbx);
                }
                if (parameters.TestReportDB)
                {
                    TestConnection(SDBConnection.ConnectionType.Reporting);
                }
                if (parameters.ViewConfiguration)
                {
                    ViewConfiguration();
                }
                if (parameters.ServiceStart)
                {
                    new IpPbxServices().Start();
                }
                if (parameters.ValidateConfigurationFile != null)
                {
                    RunTaskFile(parameters, parameters.ValidateConfigurationFile, false);
                }
                if (parameters.ConfigurationFile != null)
                {
                    RunTaskFile(parameters, parameters.ConfigurationFile, true);
                }
                return (int)ExitCode.Success;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(parameters.ExtendedExceptions ? ex.ToString() : ex.Message);
                return (int)((ex as IpPbxConfigException)?.ExitCode ?? ExitCode.Exception);
            }
        }

        /// <summary>
        /// True when the thread's principal is in the Administrators role.
        /// </summary>
        ///
        private static bool IsElevated()
        {
            return Thread.CurrentPrincipal is WindowsPrincipal principal && principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The database connection the registry holds, or null when there is none.
        /// </summary>
        ///
        private static SDBConnection ReadConnection(SDBConnection.ConnectionType type)
        {
            try
            {
                return Setup.GetCurrentDatabaseConfigurationFromRegistry(type);
            }
            catch (SConfigException)
            {
                return null;
            }
        }

        /// <summary>
        /// Prints both database connections as the registry holds them.
        /// </summary>
        ///
        private static void ViewConfiguration()
        {
            foreach (SDBConnection.ConnectionType type in new[] { SDBConnection.ConnectionType.IpPbx, SDBConnection.ConnectionType.Reporting })
            {
                Console.WriteLine("{0} database: {1}", type, (object)ReadConnection(type) ?? "not configured");
            }
        }

        /// <summary>
        /// Writes the connection of the /i? /d? /u? /p? switches to the registry (what is not given
        /// is kept from there), then creates the database when it does not exist or updates it when
        /// its schema is not up to date, as Setup does; /y skips the confirmation.
        /// </summary>
        ///
        private static void ConfigureDatabase(CommandLineParameters parameters, SDBConnection.ConnectionType type,
            string instance, string database, string user, string password)
        {
            SDBConnection connection = ReadConnection(type) ?? new SDBConnection(String.Empty);
            connection.DBInstance = instance ?? connection.DBInstance;
            connection.DBName = database ?? connection.DBName;
            connection.UserName = user ?? connection.UserName;
            connection.Password = password ?? connection.Password;
            if (String.IsNullOrEmpty(connection.DBInstance) || String.IsNullOrEmpty(connection.DBName) || String.IsNullOrEmpty(connection.UserName))
            {
                throw new IpPbxConfigException(ExitCode.InvalidArguments, type + " database: server instance, database and user must be set");
            }
            connection.WriteToRegistry(Setup.key, type);
            Console.WriteLine("{0} database configuration written: {1}", type, connection);

            SDBConnection adminConnection = new SDBConnection(connection.ConnectionString(false)) { IntegratedSecurity = true };
            Setup setup = new Setup("127.0.0.1", (ushort)LibManager.DefaultTCPPort, connection, adminConnection);
            setup.GetDatabaseSchema(out bool exists, out bool upToDate, out SDBConnection.ConnectionType _);
            if (!exists)
            {
                Confirm(parameters, String.Format("Database {0} on {1} does not exist. Create it?", connection.DBName, connection.DBInstance));
                if (type == SDBConnection.ConnectionType.IpPbx)
                {
                    setup.CreateDatabase(false, false, false);
                }
                else
                {
                    setup.CreateReportingDatabase(false, false);
                }
                Console.WriteLine("Database {0} created.", connection.DBName);
            }
            else if (!upToDate)
            {
                Confirm(parameters, String.Format("Database {0} on {1} is not up to date. Update it?", connection.DBName, connection.DBInstance));
                if (type == SDBConnection.ConnectionType.IpPbx)
                {
                    setup.UpdateFromOlderVersion();
                }
                else
                {
                    setup.UpdateReportDB();
                    setup.WriteConnectionString(connection, type);
                }
                Console.WriteLine("Database {0} updated.", connection.DBName);
            }
            else
            {
                setup.WriteConnectionString(connection, type);
                Console.WriteLine("Database {0} is up to date.", connection.DBName);
            }
        }

        /// <summary>
        /// Asks the question on the console unless /y answers it; anything but yes cancels.
        /// </summary>
        ///
        private static void Confirm(CommandLineParameters parameters, string question)
        {
            if (parameters.AssumeYes)
            {
                return;
            }
            Console.Write(question + " [y/n] ");
            string answer = (Console.ReadLine() ?? String.Empty).Trim();
            if (!answer.Equals("y", StringComparison.OrdinalIgnoreCase) && !answer.Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                throw new IpPbxConfigException(ExitCode.Cancelled, "Cancelled.");
            }
        }

        /// <summary>
        /// Tests the connection the registry holds for the database.
        /// </summary>
        ///
        private static void TestConnection(SDBConnection.ConnectionType type)
        {
            string output;
            if (!Setup.GetCurrentDatabaseConfigurationFromRegistry(type).TestConnection(false, out output))
            {
                throw new IpPbxConfigException(ExitCode.ConnectionFailed, type + " database connection failed: " + output);
            }
            Console.WriteLine(output);
        }

        /// <summary>
        /// Backs up the IpPbx database into the file, by default a new one named after the database
        /// and the time (a file name without folder lies in the server's backup folder).
        /// </summary>
        ///
        private static void BackupDatabase(string backupFile)
        {
            Setup setup = new Setup();
            string database = setup.ProductionCDSConnection.DBName;
            string file = backupFile ?? String.Format(CultureInfo.InvariantCulture, "{0}_{1:yyyyMMdd_HHmmss}.bak", database, DateTime.Now);
            setup.backupDatabase(database, file);
            Console.WriteLine("Database {0} backed up to {1}.", database, file);
        }

        /// <summary>
        /// Restores the IpPbx database from the /file backup.
        /// </summary>
        ///
        private static void RestoreDatabase(string backupFile)
        {
            if (backupFile == null)
            {
                throw new IpPbxConfigException(ExitCode.InvalidArguments, "/restore: set the backup file with /file");
            }
            Setup setup = new Setup();
            setup.restoreDatabase(setup.ProductionCDSConnection.DBName, backupFile, true);
            Console.WriteLine("Database {0} restored from {1}.", setup.ProductionCDSConnection.DBName, backupFile);
        }

        /// <summary>
        /// Loads the task file into the engine with the /cp arguments, validates its tasks and,
        /// when asked to, runs them.
        /// </summary>
        ///
        private static void RunTaskFile(CommandLineParameters parameters, string configurationFile, bool run)
        {
            // The engine finds the task types in the loaded assemblies.
            Assembly.Load("ConfigurationTasks");
            using (ConfigurationEngine engine = new ConfigurationEngine())
            {
                foreach (string argument in (parameters.UnattendedArguments ?? String.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = argument.Split(new[] { '=' }, 2);
                    if (nameValue.Length != 2)
                    {
                        throw new IpPbxConfigException(ExitCode.InvalidArguments, "/cp: '" + argument + "' is not name=value");
                    }
                    engine.CommandLineParameters[nameValue[0]] = nameValue[1];
                }
                engine.MessageLogged += (sender, e) =>
                {
                    if (e.TraceEventType != System.Diagnostics.TraceEventType.Verbose || parameters.DebugOutput)
                    {
                        Console.WriteLine("[{0}] {1}: {2}", e.TraceEventType, e.MethodName, e.Message);
                    }
                };
                engine.LoadTaskConfiguration(configurationFile, true);
                if (!engine.ValidateQueuedTaskParameter())
                {
                    throw new IpPbxConfigException(ExitCode.ValidationFailed, "Task parameter validation failed: " + configurationFile);
                }
                if (run)
                {
                    engine.RunQueue();
                }
            }
        }
    }
}
