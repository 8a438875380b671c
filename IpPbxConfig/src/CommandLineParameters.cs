using System;
using System.Collections.Generic;
using System.Globalization;
using RJH.CommandLineHelper;

namespace IpPbxConfig
{
    /// <summary>
    /// Command line parameters for the IpPbx configuration tool.
    /// </summary>
    ///
    internal class CommandLineParameters
    {
        private bool showHelp;
        private bool viewConf;
        private bool extendedExceptions;
        private bool assumeYes;
        private bool configureSecurity;
        private bool resetLicenseID;
        private bool serviceStart;
        private bool serviceStop;
        private bool configureIpPbxDb;
        private bool configureReportDb;
        private string configurationFile;
        private string validateConfigurationFile;
        private bool backupDB;
        private bool restoreDB;
        private string backupFile;
        private string unattendedArguments;
        private bool verboseOutput;

        /// <summary>
        /// Get or sets the value whether to show the command line help.
        /// </summary>
        ///
        [CommandLineSwitch("\\?", "/?\tShow this help", SwitchAttribute.ElevationNotRequired)]
        public bool ShowHelp
        {
            get
            {
                return showHelp;
            }
            set
            {
                showHelp = value;
            }
        }


        /// <summary>
        /// Set or get the value whether to view the IpPbx database configuration.
        /// </summary>
        ///
        [CommandLineSwitch("v", "/v\tView IpPbx and Report database configuration", SwitchAttribute.ElevationNotRequired)]
        public bool ViewConfiguration
        {
            get
            {
                return viewConf;
            }
            set
            {
                viewConf = value;
            }
        }


        /// <summary>
        /// The SQL server instance to contain the IpPbx database.
        /// </summary>
        ///
        [CommandLineSwitch("ii", "/ii \"Server Instance\"\tSet name of the SQL server instance (IpPbx database)", SwitchAttribute.ElevationRequired)]
        public string InstanceIpPbx
        {
            get
            {
                return databaseInstance[0];
            }
            set
            {
                // Any one of /ii, /di, /ui or /pi is enough to raise the IpPbx configure flag.
                // Values not given remain null, so whatever applies the configuration sees partial
                // input and must handle the missing parts.
                databaseInstance[0] = value;
                // Nothing ever clears this flag once set, and ConfigureIpPbxDB has no setter. The
                // only way to request IpPbx configuration is through these four switch setters.
                configureIpPbxDb = true;
            }
        }


        /// <summary>
        /// The IpPbx database name.
        /// </summary>
        ///
        [CommandLineSwitch("di", "/di \"Database\"\tSet name of the database (IpPbx database)", SwitchAttribute.ElevationRequired)]
        public string DatabaseIpPbx
        {
            get
            {
                return databaseNames[0];
            }
            set
            {
                databaseNames[0] = value;
                configureIpPbxDb = true;
            }
        }


        /// <summary>
        /// The user to access the IpPbx database.
        /// </summary>
        ///
        [CommandLineSwitch("ui", "/ui \"User\"\tSet name of the user account (IpPbx database)", SwitchAttribute.ElevationRequired)]
        public string UserIpPbx
        {
            get
            {
                return databaseUserNames[0];
            }
            set
            {
                databaseUserNames[0] = value;
                configureIpPbxDb = true;
            }
        }


        /// <summary>
        /// The password to access the IpPbx database.
        /// </summary>
        ///
        [CommandLineSwitch("pi", "/pi \"Password\"\tSet password of the user account (IpPbx database)", SwitchAttribute.ElevationRequired)]
        public string PasswordIpPbx
        {
            get
            {
                return databasePasswords[0];
            }
            set
            {
                databasePasswords[0] = value;
                configureIpPbxDb = true;
            }
        }


        /// <summary>
        /// Test the IpPbx database.
        /// </summary>
        ///
        [CommandLineSwitch("ti", "/ti\tTest the IpPbx database connection", SwitchAttribute.ElevationNotRequired)]
        public bool TestIpPbxDB
        {
            get
            {
                return testDb[0];
            }
            set
            {
                testDb[0] = value;
            }
        }


        /// <summary>
        /// The backup filename to create the backup of the IpPbx database. When not set an unique filename will be used.
        /// </summary>
        ///
        [CommandLineSwitch("backup", "/backup \tCreate a database backup of the IpPbx database\nWhen filename is not set an unique filename will be used", SwitchAttribute.ElevationRequired)]
        public bool BackupDatabase
        {
            get
            {
                return backupDB;
            }
            set
            {
                backupDB = value;
            }
        }

        /// <summary>
        /// The backup filename to restore from.
        /// </summary>
        ///
        [CommandLineSwitch("restore", "/restore \tRestore a IpPbx database from a backup file\nMust set the backup filename (/file)", SwitchAttribute.ElevationRequired)]
        public bool RestoreDatabase
        {
            get
            {
                return restoreDB;
            }
            set
            {
                restoreDB = value;
            }
        }

        /// <summary>
        /// The file to use as backup or restore for the IpPbx database.
        /// </summary>
        ///
        [CommandLineSwitch("file", "/file \"Backup File\"\tSet filename for database backup or restore\nBackup and Restore use the default IpPbx backup folder", SwitchAttribute.Additional)]
        public string BackupFile
        {
            get
            {
                return backupFile;
            }
            set
            {
                backupFile = value;
            }
        }

        /// <summary>
        /// The SQL server instance to contain the Report database.
        /// </summary>
        ///
        [CommandLineSwitch("ir", "/ir \"Server Instance\"\tSet name of the SQL server instance (Report database)", SwitchAttribute.ElevationRequired)]
        public string InstanceReport
        {
            get
            {
                return databaseInstance[1];
            }
            set
            {
                // Writes slot 1, the Report side. Mixing up the index with the IpPbx properties
                // would send values to the wrong database.
                databaseInstance[1] = value;
                // Any one of /ir, /dr, /ur or /pr raises the Report configure flag, independently
                // of the IpPbx flag. Both can be set in one run.
                configureReportDb = true;
            }
        }


        /// <summary>
        /// The Report database name.
        /// </summary>
        ///
        [CommandLineSwitch("dr", "/dr \"Database\"\tSet name of the database (Report database)", SwitchAttribute.ElevationRequired)]
        public string DatabaseReport
        {
            get
            {
                return databaseNames[1];
            }
            set
            {
                databaseNames[1] = value;
                configureReportDb = true;
            }
        }


        /// <summary>
        /// The user to access the Report database.
        /// </summary>
        ///
        [CommandLineSwitch("ur", "/ur \"User\"\tSet name of the user account (Report database)", SwitchAttribute.ElevationRequired)]
        public string UserReport
        {
            get
            {
                return databaseUserNames[1];
            }
            set
            {
                databaseUserNames[1] = value;
                configureReportDb = true;
            }
        }


        /// <summary>
        /// The password to access the Report database.
        /// </summary>
        ///
        [CommandLineSwitch("pr", "/pr \"Password\"\tSet password of the user account (Report database)", SwitchAttribute.ElevationRequired)]
        public string PasswordReport
        {
            get
            {
                return databasePasswords[1];
            }
            set
            {
                databasePasswords[1] = value;
                configureReportDb = true;
            }
        }




        /// <summary>
        /// Test the Report database.
        /// </summary>
        ///
        [CommandLineSwitch("tr", "/tr\tTest the Report database connection", SwitchAttribute.ElevationNotRequired)]
        public bool TestReportDB
        {
            get
            {
                return testDb[1];
            }
            set
            {
                testDb[1] = value;
            }
        }


        /// <summary>
        /// Reset licensing ID
        /// </summary>
        ///
        [CommandLineSwitch("r", "/r\tReset the local computer licensing identity", SwitchAttribute.ElevationRequired)]
        public bool ResetLicenseID
        {
            get
            {
                return resetLicenseID;
            }
            set
            {
                resetLicenseID = value;
            }
        }

        /// <summary>
        /// Gets or sets the security configuration.
        /// </summary>
        ///
        [CommandLineSwitch("l", "/l\tConfigure local security settings", SwitchAttribute.ElevationRequired)]
        public bool ConfigureSecurity
        {
            get
            {
                return configureSecurity;
            }
            set
            {
                configureSecurity = value;
            }
        }

        /// <summary>
        /// Start the Services
        /// </summary>
        ///
        [CommandLineSwitch("start", "/start\tStart all IpPbx Services", SwitchAttribute.ElevationRequired)]
        public bool ServiceStart
        {
            get
            {
                return serviceStart;
            }
            set
            {
                serviceStart = value;
            }
        }

        /// <summary>
        /// Stop the Services
        /// </summary>
        ///
        [CommandLineSwitch("stop", "/stop\tStop all IpPbx Services", SwitchAttribute.ElevationRequired)]
        public bool ServiceStop
        {
            get
            {
                return serviceStop;
            }
            set
            {
                serviceStop = value;
            }
        }

        /// <summary>
        /// Configuration file as text file.
        /// Command line parameters from this file take precedence over other configration settings!
        /// </summary>
        ///
        [CommandLineSwitch("c", "/c \"Config File\"\tUse \"Config File\" to perform unattended configuration", SwitchAttribute.ElevationRequired)]
        public string ConfigurationFile
        {
            get
            {
                return configurationFile;
            }
            set
            {
                configurationFile = value;
            }
        }

        /// <summary>
        /// Replacement of placeholders in unattended configuration file
        /// </summary>
        ///
        [CommandLineSwitch("cp", "/cp \"name=value;n2=value2\"\tArguments to pass to unattended configuration. Names are case-sensitive", SwitchAttribute.ElevationRequired)]
        public string UnattendedArguments
        {
            get
            {
                return unattendedArguments;
            }
            set
            {
                unattendedArguments = value;
            }
        }

        /// <summary>
        /// Validate the configuration file without executing any commands.
        /// </summary>
        ///
        [CommandLineSwitch("vc", "/vc \"Config File\"\tValidate configuration file. Does not execute the file", SwitchAttribute.ElevationNotRequired)]
        public string ValidateConfigurationFile
        {
            get
            {
                return validateConfigurationFile;
            }
            set
            {
                validateConfigurationFile = value;
            }
        }

        /// <summary>
        /// Show extended exception messages
        /// </summary>
        ///
        [CommandLineSwitch("ex", "/ex\tShow extended exception messages", SwitchAttribute.Additional)]
        public bool ExtendedExceptions
        {
            get
            {
                return extendedExceptions;
            }
            set
            {
                extendedExceptions = value;
            }
        }

        /// <summary>
        /// Suppress all prompts and assume yes as answer.
        /// </summary>
        ///
        [CommandLineSwitch("y", "/y\tSuppress all prompts and assume yes as answer", SwitchAttribute.Additional)]
        public bool AssumeYes
        {
            get
            {
                return assumeYes;
            }
            set
            {
                assumeYes = value;
            }
        }

        /// <summary>
        /// Write verbose output to the console.
        /// </summary>
        ///
        [CommandLineSwitch("verbose", "/verbose\tWrite verbose output to the console", SwitchAttribute.Additional)]
        public bool DebugOutput
        {
            get
            {
                return verboseOutput;
            }
            set
            {
                verboseOutput = value;
            }
        }

        /// <summary>
        /// Hidden feature: Import a file in the ippbx database for misc category
        /// </summary>
        ///
        [CommandLineSwitch("importFile", "/importFile \"File name\"\tImport a file in the ippbx database, misc category")]
        public string ImportFile { get; set; }

        /// <summary>
        /// Hidden feature: Exports a file from the ippbx database for misc category
        /// </summary>
        ///
        [CommandLineSwitch("exportFile", "/exportFile \"Database file name\"\tExports a file from the ippbx database, misc category")]
        public string ExportFile { get; set; }

        /// <summary>
        /// Hidden feature: Exports a file from the given file system location
        /// </summary>
        ///
        [CommandLineSwitch("exportLocation", "/exportLocation \"File system location\"\tExports a file from the this location. Can be directory or file name")]
        public string ExportLocation { get; set; }

        /// <summary>
        /// VpnServerSetup for PhoneClients, gets or creates openvpn server certificate, saves public host and port, enables remote functionality for phone devices
        /// </summary>
        ///
        [CommandLineSwitch("vpnSrvSetup", "/vpnSrvSetup\tGets or creates open vpn server certificate, saves public vpn endpoint, enables remote functionality for phone devices")]
        public string VpnServerSetup { get; set; }

        /// <summary>
        /// VpnServerUninstall for PhoneClients, disables remote functionality for phone devices
        /// </summary>
        ///
        [CommandLineSwitch("vpnSrvUninstall", "/vpnSrvUninstall\tDisables remote functionality for phone devices")]
        public bool VpnServerUninstall { get; set; }

        /// <summary>
        /// VpnServerUpdate for PhoneClients, gets openvpn server certificate and revocation list
        /// </summary>
        ///
        [CommandLineSwitch("vpnSrvUpdate", "/vpnSrvUpdate\tGets open vpn server certificate and revocation list")]
        public bool VpnServerUpdate { get; set; }

        /// <summary>
        /// The certLocation for vpnSrvSetup and the vpnSrvGetCert action
        /// </summary>
        ///
        [CommandLineSwitch("certLocation", "/certLocation \"File system location\"\tLocation to save certificate file. Can be directory or file name")]
        public string CertLocation { get; set; }

        /// <summary>
        /// Upload the vendor packages from the ipPbxConfig directory into the DB if new versions available
        /// </summary>
        ///
        [CommandLineSwitch("uploadVendorPckgs", "/uploadVendorPckgs\tReloads the vendorpackages from VelvodexWare folder into DB")]
        public bool UploadVendorPckgs { get; set; }

        /// <summary>
        /// configure IpPbx database flag
        /// </summary>
        ///
        public bool ConfigureIpPbxDB
        {
            get
            {
                return configureIpPbxDb;
            }
        }

        /// <summary>
        /// configure report db flag
        /// </summary>
        ///
        public bool ConfigureReportDB
        {
            get
            {
                return configureReportDb;
            }
        }

        /// <summary>
        /// Slot 0 of each of these arrays holds the IpPbx database setting and slot 1 the Report
        /// database setting. The paired properties index them by those fixed positions, so there
        /// must always be exactly two elements.
        /// </summary>
        private string[] databaseInstance = new string[2];
        /// <summary>
        /// Entries stay null until the matching switch is given. A null here means "not supplied on
        /// the command line", not an empty name.
        /// </summary>
        private string[] databaseNames = new string[2];
        private string[] databaseUserNames = new string[2];
        private string[] databasePasswords = new string[2];
        /// <summary>
        /// Both flags start false. Setting a test switch never marks its database for
        /// configuration, so testing alone leaves ConfigureIpPbxDB and ConfigureReportDB unchanged.
        /// </summary>
        private bool[] testDb = new bool[2];

        /// <summary>
        /// One formatted row of help output, split from a switch description at its first tab.
        /// </summary>
        private struct HelpLine
        {
            public string CommandSwitch;
            public string CommandText;
        }

        /// <summary>
        /// Print command line help.
        /// </summary>
        ///
        public static void PrintHelp(Parser p)
        {
            List<HelpLine> helpLines = new List<HelpLine>(p.Switches.Count);
            int maxSwitchLength = 0;

            foreach (SwitchInfo SwitchInfo in p.Switches)
            {
                HelpLine helpLine;
                // Only the first two tab-separated pieces are used, so any further tabs drop the
                // text after them. A description with no tab gives an empty help column.
                string[] helpText = SwitchInfo.Description.Split('\t');
                helpLine.CommandSwitch = helpText.Length >= 1 ? helpText[0] : String.Empty;
                helpLine.CommandText = helpText.Length >= 2 ? helpText[1] : String.Empty;
                helpLines.Add(helpLine);

                // The widest switch text sets the column width for every row. For example, a
                // longest entry of 34 characters pads all switch texts to 34.
                maxSwitchLength = Math.Max(maxSwitchLength, helpLine.CommandSwitch.Length);
            }

            // The console title is printed first as the help heading, so the output depends on
            // whatever title the process has set.
            Console.WriteLine(Console.Title);
            Console.WriteLine("Changes the IpPbx configuration.\n");
            // Builds a composite format such as "  {0,-34} {1}". The left-aligned padding comes
            // from the computed width, and the invariant culture keeps the number free of locale
            // formatting.
            string helpEntryFormat = "  {0,-" + maxSwitchLength.ToString(CultureInfo.InvariantCulture) + "} {1}";
            // The indent is the width plus 3: two leading spaces and one separating space. With a
            // width of 34, continuation lines start at column 37, exactly under the help text.
            string nextLine = System.Environment.NewLine + new String(' ', maxSwitchLength + 3);

            foreach (HelpLine entry in helpLines)
            {
                // Only "\n" is replaced. A "\r\n" inside a description would keep its carriage
                // return.
                string help = entry.CommandText.Replace("\n", nextLine);
                Console.WriteLine(helpEntryFormat, entry.CommandSwitch, help);
            }
        }
    }
}
