using System;
using System.Collections.Generic;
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
using SWConfigDataClientLib.Proxies.Files;
using SWConfigDataClientLib.Proxies.OpenVpn;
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
                if (parameters.ResetLicenseID)
                {
                    new Setup().SetInstanceId(Guid.NewGuid().ToString());
                    Console.WriteLine("The local computer licensing identity was reset.");
                }
                if (parameters.ImportFile != null)
                {
                    ImportFile(parameters.ImportFile);
                }
                if (parameters.ExportFile != null)
                {
                    ExportFile(parameters.ExportFile, parameters.ExportLocation);
                }
                if (parameters.VpnServerSetup != null)
                {
                    SetupVpnServer(ParseVpnServerSetup(parameters.VpnServerSetup), parameters.CertLocation);
                }
                if (parameters.VpnServerUninstall)
                {
                    new LibManager().GetOpenVpnFacade().SetPhoneRemoteFunctionality(false);
                    Console.WriteLine("Remote functionality for phone devices disabled.");
                }
                if (parameters.VpnServerUpdate)
                {
                    UpdateVpnServer(parameters.CertLocation);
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
                foreach (string[] nameValue in NameValuePairs(parameters.UnattendedArguments, "/cp"))
                {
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

        /// <summary>
        /// The name=value pairs, separated by ';', of the switch's value.
        /// </summary>
        ///
        private static IEnumerable<string[]> NameValuePairs(string value, string switchName)
        {
            foreach (string argument in (value ?? String.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = argument.Split(new[] { '=' }, 2);
                if (nameValue.Length != 2)
                {
                    throw new IpPbxConfigException(ExitCode.InvalidArguments, switchName + ": '" + argument + "' is not name=value");
                }
                yield return nameValue;
            }
        }

        /// <summary>
        /// The file at the location: in it under the file name when it is a folder (an existing one,
        /// or one to create when the location ends with a separator), else the location itself.
        /// </summary>
        ///
        private static string TargetFile(string location, string fileName)
        {
            char last = location[location.Length - 1];
            if (last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar || Directory.Exists(location))
            {
                return Path.Combine(Directory.CreateDirectory(location).FullName, fileName);
            }
            return Path.GetFullPath(location);
        }

        /// <summary>
        /// Stores the file in the database under its name, global scope, misc category, replacing
        /// one of the same name.
        /// </summary>
        ///
        private static void ImportFile(string file)
        {
            if (!File.Exists(file))
            {
                throw new IpPbxConfigException("/importFile: file " + file + " not found");
            }
            string name = Path.GetFileName(file);
            new Setup().AddFileEx(name, SWConfigDataLib.Datamanager.FileScope.Global, PreDefinedFileCategory.Misc.ToString(), 0, 0,
                false, false, String.Empty, false, false, false, String.Empty, Path.GetFullPath(file), true);
            Console.WriteLine("File {0} imported.", name);
        }

        /// <summary>
        /// Writes the database file of that name (global scope, misc category) to the location, by
        /// default into the current folder.
        /// </summary>
        ///
        private static void ExportFile(string name, string location)
        {
            FilesFacade filesFacade = new LibManager().GetFilesFacade();
            FileListPrimaryCollection files = filesFacade.GetFileList(name, FileScope.Global, PreDefinedFileCategory.Misc, 0, true);
            if (files.Count == 0)
            {
                throw new IpPbxConfigException("/exportFile: file " + name + " not found in the database");
            }
            string target = TargetFile(location ?? Environment.CurrentDirectory, name);
            File.WriteAllBytes(target, filesFacade.GetIpPbxFileData(files[0].FileID));
            Console.WriteLine("File {0} exported to {1}.", name, target);
        }

        /// <summary>
        /// The OpenVPN server settings of /vpnSrvSetup: PublicHost, PublicPort (1 to 65535) and
        /// Protocol (udp or tcp) as name=value pairs.
        /// </summary>
        ///
        private static OpenVpnServerSetup ParseVpnServerSetup(string value)
        {
            OpenVpnServerSetup setup = new OpenVpnServerSetup();
            foreach (string[] nameValue in NameValuePairs(value, "/vpnSrvSetup"))
            {
                switch (nameValue[0].Trim().ToLowerInvariant())
                {
                    case "publichost":
                        setup.PublicHost = nameValue[1].Trim();
                        break;
                    case "publicport":
                        setup.PublicPort = Int32.TryParse(nameValue[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int port) ? port : 0;
                        break;
                    case "protocol":
                        setup.Protocol = nameValue[1].Trim().ToLowerInvariant();
                        break;
                    default:
                        throw new IpPbxConfigException(ExitCode.InvalidArguments, "/vpnSrvSetup: unknown property '" + nameValue[0] + "'");
                }
            }
            if (String.IsNullOrEmpty(setup.PublicHost))
            {
                throw new IpPbxConfigException(ExitCode.InvalidArguments, "/vpnSrvSetup: PublicHost must be set");
            }
            if (setup.PublicPort < 1 || setup.PublicPort > 65535)
            {
                throw new IpPbxConfigException(ExitCode.InvalidArguments, "/vpnSrvSetup: PublicPort must be a number from 1 to 65535");
            }
            if (setup.Protocol != "udp" && setup.Protocol != "tcp")
            {
                throw new IpPbxConfigException(ExitCode.InvalidArguments, "/vpnSrvSetup: Protocol must be udp or tcp");
            }
            return setup;
        }

        /// <summary>
        /// Gets the OpenVPN server certificate from the CDS (which creates it when there is none),
        /// saves the public endpoint and turns the remote functionality for phone devices on; with
        /// /certLocation the certificate is written there.
        /// </summary>
        ///
        private static void SetupVpnServer(OpenVpnServerSetup setup, string certLocation)
        {
            OpenVpnFacade openVpnFacade = new LibManager().GetOpenVpnFacade();
            byte[] certificate = openVpnFacade.GetOpenVpnServerCertificate(true);
            openVpnFacade.SetOpenVpnServerEndpoint(setup.PublicHost, setup.PublicPort, setup.Protocol);
            openVpnFacade.SetPhoneRemoteFunctionality(true);
            Console.WriteLine("OpenVPN server endpoint {0}:{1} ({2}) saved, remote functionality for phone devices enabled.",
                setup.PublicHost, setup.PublicPort, setup.Protocol);
            if (certLocation != null)
            {
                WriteVpnServerCertificate(certificate, certLocation);
            }
        }

        /// <summary>
        /// Writes the OpenVPN server certificate (PKCS#12 with its key and root, no password) to the
        /// location and returns the file.
        /// </summary>
        ///
        private static string WriteVpnServerCertificate(byte[] certificate, string certLocation)
        {
            string file = TargetFile(certLocation, "OpenVpnServer.p12");
            File.WriteAllBytes(file, certificate);
            Console.WriteLine("OpenVPN server certificate written to {0}.", file);
            return file;
        }

        /// <summary>
        /// Writes the OpenVPN server certificate and, beside it, the CDS's certificate revocation
        /// list (PEM) to /certLocation.
        /// </summary>
        ///
        private static void UpdateVpnServer(string certLocation)
        {
            if (certLocation == null)
            {
                throw new IpPbxConfigException(ExitCode.InvalidArguments, "/vpnSrvUpdate: set the location with /certLocation");
            }
            OpenVpnFacade openVpnFacade = new LibManager().GetOpenVpnFacade();
            byte[] certificate = openVpnFacade.GetOpenVpnServerCertificate(false);
            if (certificate == null)
            {
                throw new IpPbxConfigException("/vpnSrvUpdate: there is no OpenVPN server certificate yet, set the server up with /vpnSrvSetup");
            }
            string crlFile = Path.ChangeExtension(WriteVpnServerCertificate(certificate, certLocation), ".crl.pem");
            File.WriteAllText(crlFile, "-----BEGIN X509 CRL-----\n" +
                Convert.ToBase64String(openVpnFacade.GetOpenVpnCertificateRevocationList(), Base64FormattingOptions.InsertLineBreaks) +
                "\n-----END X509 CRL-----\n");
            Console.WriteLine("Certificate revocation list written to {0}.", crlFile);
        }
    }
}
