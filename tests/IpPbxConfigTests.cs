/*
 * Drives the IpPbxConfig command-line program end to end through its Main and asserts on the exit
 * code and the captured text. Each run replaces console input, output and error and the thread
 * principal for its duration. The first class covers help layout, unknown switches, task-file
 * validation and runs with the GreetingTask defined here. It also covers the refusal of elevated
 * switches to a user without administrator rights and the logging of an account name with braces.
 * The second class gives each test a new temp store file and clears the connection values in the
 * local-machine registry, restoring them afterwards, then exercises the database, package, reset,
 * file and OpenVPN switches. Both classes join the 'Store' collection because the console,
 * Store.FileName and the registry key are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using IpPbx.DCF.Provisioning.Model;
using IpPbxConfigurationEngine;
using Microsoft.Win32;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using SWConfigDataSharedLib.Config;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A task of the test assembly: needs the parameter Greeting and logs it when it runs.
    /// </summary>
    [ConfigurationTask]
    public class GreetingTask : BaseConfigurationTask
    {
        /// <summary>
        /// No preparation is needed on load: the parameter is read only when the task validates or
        /// works.
        /// </summary>
        public override void OnLoad()
        {
        }

        /// <summary>
        /// Returns false when Greeting is missing or empty. The program then reports a task
        /// parameter validation failure with exit code 4.
        /// </summary>
        public override bool ValidateParameter() => IsParameterNonEmptyString("Greeting");

        /// <summary>
        /// This text is what the tests search for in the captured output, as in 'Greeting is hi
        /// there'.
        /// </summary>
        protected override void DoWork() => LogMessage(TraceEventType.Information, "Greeting is {0}", Parameters["Greeting"]);
    }

    /// <summary>
    /// IpPbxConfig run through its Main, with the console captured (so one test at a time, in the
    /// one collection of all console and store users).
    /// </summary>
    [Collection("Store")]
    public class IpPbxConfigTests : IDisposable
    {
        /// <summary>
        /// The namespace that every generated task file declares on its root element.
        /// </summary>
        private const string Ns = "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration";
        /// <summary>
        /// Static so that the static helpers can record the files they create. Dispose deletes them
        /// after each test, because xUnit makes a new instance for every test.
        /// </summary>
        private static readonly List<string> TaskFiles = new List<string>();

        public void Dispose()
        {
            TaskFiles.ForEach(File.Delete);
            TaskFiles.Clear();
        }

        private static string WriteTaskFile(string xml)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            TaskFiles.Add(file);
            return file;
        }

        /// <summary>
        /// Builds a file with one task whose Type names GreetingTask in the Tests assembly in
        /// assembly-qualified form. The greeting becomes the text of its Greeting parameter.
        /// </summary>
        private static string GreetingTaskFile(string greeting) => WriteTaskFile(
            "<IpPbxConfiguration xmlns=\"" + Ns + "\"><Task Id=\"Greet\" Type=\"Tests.GreetingTask, Tests\">" +
            "<Parameter Name=\"Greeting\">" + greeting + "</Parameter></Task></IpPbxConfiguration>");

        /// <summary>
        /// Runs Main as the given user and returns its exit code and everything it wrote.
        /// </summary>
        internal static (int ExitCode, string Output) Run(IPrincipal user, params string[] args)
        {
            // One writer takes both standard output and standard error, so the returned text keeps
            // messages in the order they were written.
            var output = new StringWriter();
            // Saves every global that the run changes, so the finally block can put each one back
            // even when Main throws.
            var (stdin, stdout, stderr, principal) = (Console.In, Console.Out, Console.Error, Thread.CurrentPrincipal);
            // Supplies 'n' as the first answer on the console, so a prompt such as the
            // create-database question is declined rather than waiting for input.
            Console.SetIn(new StringReader("n" + Environment.NewLine));
            Console.SetOut(output);
            Console.SetError(output);
            // The program takes the caller's rights from Thread.CurrentPrincipal, so a test can
            // run as another principal without changing the process token.
            Thread.CurrentPrincipal = user;
            try
            {
                return (IpPbxConfig.Program.Main(args), output.ToString());
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
                Console.SetError(stderr);
                Thread.CurrentPrincipal = principal;
            }
        }

        /// <summary>
        /// Runs as the Windows identity of the test process itself.
        /// </summary>
        internal static (int ExitCode, string Output) Run(params string[] args) =>
            Run(new WindowsPrincipal(WindowsIdentity.GetCurrent()), args);

        [Fact]
        public void HelpListsEverySwitchInAlignedColumnsAndAnUnknownSwitchFails()
        {
            var (exitCode, output) = Run("/?");
            Assert.Equal(0, exitCode);
            Assert.Contains("Changes the IpPbx configuration.", output);
            // Switch lines are those that start with two spaces and a slash. The count is the
            // number of switches the help must list.
            var lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Where(l => l.StartsWith("  /")).ToList();
            Assert.Equal(33, lines.Count);
            // The description column is where the text of the first switch starts. The /c line
            // must start its text at the same index, and a continuation line is indented by
            // exactly that many spaces.
            var column = lines[0].IndexOf("Show this help", StringComparison.Ordinal);
            Assert.Equal(column, lines.Single(l => l.StartsWith("  /c ")).IndexOf("Use \"Config File\"", StringComparison.Ordinal));
            Assert.Contains(new string(' ', column) + "Must set the backup filename (/file)", output);

            (exitCode, output) = Run("/nosuchswitch");
            // An unknown switch exits with 2, and the help is printed after the error.
            Assert.Equal(2, exitCode);
            Assert.Contains("Unknown argument '/nosuchswitch'.", output);
            Assert.Contains("Changes the IpPbx configuration.", output);
        }

        /// <summary>
        /// Three kinds of failure, each exiting with 1: XML that ends early, a task without its
        /// required Type attribute, and a Type that cannot be resolved.
        /// </summary>
        [Theory]
        [InlineData("<IpPbxConfiguration><Task>", "Unexpected end of file")]
        [InlineData("<IpPbxConfiguration xmlns=\"" + Ns + "\"><Task Id=\"T1\" /></IpPbxConfiguration>", "The required attribute 'Type' is missing.")]
        [InlineData("<IpPbxConfiguration xmlns=\"" + Ns + "\"><Task Id=\"T1\" Type=\"No.Such.Task, NoSuchAssembly\" /></IpPbxConfiguration>", "Type No.Such.Task, NoSuchAssembly not found")]
        public void ValidatingABadTaskFileFailsWithTheReason(string xml, string reason)
        {
            // The reason comes from the XML reader, the schema check or the type lookup, and must
            // appear verbatim in the output.
            var (exitCode, output) = Run("/vc", WriteTaskFile(xml));
            Assert.Equal(1, exitCode);
            Assert.Contains(reason, output);
        }

        [Fact]
        public void ValidatingReadsTheTaskParametersOfTheFile()
        {
            // A non-empty greeting passes with 0. An empty one makes ValidateParameter return
            // false, which gives exit code 4.
            Assert.Equal(0, Run("/vc", GreetingTaskFile("hello")).ExitCode);
            var (exitCode, output) = Run("/vc", GreetingTaskFile(""));
            Assert.Equal(4, exitCode);
            Assert.Contains("Task parameter validation failed", output);
        }

        [Fact]
        public void ConfigurationRunsTheTasksWithTheCommandLineArgumentsOverTheFile()
        {
            // /cp takes Name=value pairs separated by semicolons. Greeting=hi there replaces the
            // file's 'hello', and the extra Other pair does not make the run fail.
            var (exitCode, output) = Run("/c", GreetingTaskFile("hello"), "/cp", "Greeting=hi there;Other=1");
            Assert.Equal(0, exitCode);
            Assert.Contains("Greeting is hi there", output);
        }

        [Fact]
        public void AnElevationRequiredSwitchIsRefusedWithoutAdministratorRights()
        {
            // The test expects this principal to lack the administrator role that the /c switch
            // requires.
            var user = new WindowsPrincipal(new WindowsIdentity("nobody"));
            var (exitCode, output) = Run(user, "/c", GreetingTaskFile("hello"));
            Assert.Equal(3, exitCode);
            Assert.Contains("Administrator rights are required to use /c \"Config File\"", output);
            // The rights check comes before any task runs, so the greeting is never logged.
            Assert.DoesNotContain("Greeting is", output);
        }

        [Fact]
        public void UtilitiesLogAnAccountNameWithABrace()
        {
            var utilities = new IpPbxConfigUtility.Utilities();
            var messages = new List<string>();
            utilities.TraceMessage += (sender, e) => messages.Add(e.Message);
            // Record.Exception swallows whatever the DCOM change throws; only the first trace
            // message is checked. The braces in the AppId and in the account name must reach the
            // message as plain text, and the AppId is shown without its surrounding braces.
            Record.Exception(() => utilities.SetApplicationDCOMPermissions("{00000000-0000-0000-0000-000000000001}", new NTAccount("PBX", "svc{pbx}"), true, true, true));
            Assert.Contains(@"AppId: '00000000-0000-0000-0000-000000000001' / Account: 'PBX\svc{pbx}' / Launch: True", messages.FirstOrDefault());
        }
    }

    /// <summary>
    /// IpPbxConfig's database switches over a temp store and a fresh registry; no SQL Server runs
    /// on this machine (the prompt of a run without /y is answered no).
    /// </summary>
    [Collection("Store")]
    public class IpPbxConfigDatabaseTests : IDisposable
    {
        /// <summary>
        /// The registry values for the IpPbx and reporting database connections. Both are absent at
        /// the start of each test.
        /// </summary>
        private static readonly string[] ValueNames = { "DBData", "DBReportingData" };
        /// <summary>
        /// The values found before the test, in the same order as ValueNames. An entry is null
        /// where the value did not exist.
        /// </summary>
        private readonly object[] savedValues;
        /// <summary>
        /// A scratch folder for each test instance; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public IpPbxConfigDatabaseTests()
        {
            // A new store file for each test keeps earlier data out. A ConnectTimeout of 1 keeps
            // the failing SQL Server attempts short.
            Store.FileName = Path.Combine(Path.GetTempPath(), "CdsStore-" + Guid.NewGuid().ToString("N") + ".xml");
            SDBConnection.ConnectTimeout = 1;
            using (var key = Registry.LocalMachine.CreateSubKey(SDBConnection.RegistryKeyPath))
            {
                this.savedValues = ValueNames.Select(name => key.GetValue(name)).ToArray();
                // With throwOnMissingValue set to false, deleting a value that is absent is not an
                // error.
                Array.ForEach(ValueNames, name => key.DeleteValue(name, false));
            }
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SDBConnection.RegistryKeyPath))
            {
                for (var i = 0; i < ValueNames.Length; i++)
                {
                    // The value a test wrote is removed first and the saved one is written back,
                    // so a value that was absent before stays absent.
                    key.DeleteValue(ValueNames[i], false);
                    if (this.savedValues[i] != null)
                    {
                        key.SetValue(ValueNames[i], this.savedValues[i]);
                    }
                }
            }
            File.Delete(Store.FileName);
            Directory.Delete(this.folder, true);
        }

        private static void WriteConnection() =>
            new SDBConnection("Data Source=localhost;Initial Catalog=IpPbx;User ID=pbx;Password=secret").WriteToRegistry("Ippbx ConfigDataStore Configuration");

        /// <summary>
        /// The certificate chain of a PKCS#12 file without password, its own certificate first.
        /// </summary>
        private static X509Certificate[] ReadChain(string file)
        {
            // The empty char array is the empty password. The first alias that holds a private key
            // is taken, and its chain is returned with that certificate first.
            var store = new Pkcs12StoreBuilder().Build();
            using (var stream = File.OpenRead(file))
            {
                store.Load(stream, new char[0]);
            }
            return store.GetCertificateChain(store.Aliases.First(store.IsKeyEntry)).Select(x => x.Certificate).ToArray();
        }

        /// <summary>
        /// Reads the flag from the stored OpenVPN server config. Taking the property throws if no
        /// config has been stored.
        /// </summary>
        private static bool PhoneRemoteFunctionality() => Store.Read<OpenVpnServerConfig>(OpenVpnServerConfig.StoreKey).PhoneRemoteFunctionality;

        [Fact]
        public void DatabaseSwitchesWriteTheConnectionAndReportTheFailedSqlServerConnection()
        {
            // With neither connection value present, /v reports both databases as not configured,
            // and /ti fails with 1.
            var (exitCode, output) = IpPbxConfigTests.Run("/v");
            Assert.Equal(0, exitCode);
            Assert.Contains("IpPbx database: not configured", output);
            Assert.Contains("Reporting database: not configured", output);
            Assert.Equal(1, IpPbxConfigTests.Run("/ti").ExitCode);

            (exitCode, output) = IpPbxConfigTests.Run("/ii", "localhost", "/di", "IpPbx", "/ui", "pbx", "/pi", "secret");
            // Setting the IpPbx connection parts asks whether to create the database. The 'n'
            // supplied by Run declines, and the exit code is 6.
            Assert.Equal(6, exitCode);
            Assert.Contains("Database IpPbx on localhost does not exist. Create it? [y/n]", output);
            (exitCode, output) = IpPbxConfigTests.Run("/di", "Other", "/y");
            Assert.Equal(1, exitCode);
            Assert.DoesNotContain("Create it?", output);
            Assert.Contains("IpPbx database: Data Source=localhost;Initial Catalog=Other;User ID=pbx;Password=*****", IpPbxConfigTests.Run("/v").Output);

            (exitCode, output) = IpPbxConfigTests.Run("/ti");
            // Once a connection is configured, /ti tries to connect and fails with 5.
            Assert.Equal(5, exitCode);
            Assert.Contains("IpPbx database connection failed: ", output);
            // /restore without /file is a usage error, exit code 2.
            Assert.Equal(2, IpPbxConfigTests.Run("/restore").ExitCode);
            // With /ex, each job must fail inside the database layer. The method named in the
            // output shows that the switch got past its argument checks.
            foreach (var (job, reached) in new[] { ("/backup", "DatabaseManager.backupDataBase"), ("/restore /file x.bak", "DatabaseManager.restoreDataBase"), ("/l", "Setup.CheckDBSecurity") })
            {
                (exitCode, output) = IpPbxConfigTests.Run((job + " /ex").Split(' '));
                Assert.Equal(1, exitCode);
                Assert.Contains("SWConfigDataSharedLib.Exceptions.UserDbException", output);
                Assert.Contains(reached, output);
            }
        }

        [Fact]
        public void UploadVendorPckgsImportsThePackagesBesideTheProgramAndSkipsOnesWithoutContent()
        {
            // The zips are written into the base directory that the program scans for packages,
            // and they are removed in the finally block.
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var withContent = Path.Combine(folder, "IpPbx.DCF.Provisioning.Acme.zip");
            var withoutContent = Path.Combine(folder, "IpPbx.DCF.Provisioning.Broken.zip");
            var packageFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                new Content { PackageId = "acme-pkg", Version = "2.0", VendorName = "Acme" }.SerializeToFile(Path.Combine(packageFolder, "content.xml"));
                File.WriteAllText(Path.Combine(packageFolder, "template.xml"), "<template/>");
                ZipFile.CreateFromDirectory(packageFolder, withContent);
                // The second zip holds only the template, so it checks that a package without
                // content.xml is skipped rather than failing the run.
                File.Delete(Path.Combine(packageFolder, "content.xml"));
                ZipFile.CreateFromDirectory(packageFolder, withoutContent);
                WriteConnection();

                // Two runs must still leave a single package, so importing an existing package
                // again adds nothing.
                Assert.Equal(0, IpPbxConfigTests.Run("/uploadVendorPckgs").ExitCode);
                Assert.Equal(0, IpPbxConfigTests.Run("/uploadVendorPckgs").ExitCode);
                var package = Assert.Single(Store.Read<List<VendorPackage>>(VendorPackage.StoreKey));
                Assert.Equal(("acme-pkg", "2.0", "Acme", VendorPackageState.Active), (package.PackageId, package.Version, package.VendorName, package.State));
                var file = Assert.Single(Store.Read<List<IpPbxFile>>(IpPbxFile.StoreKey));
                // The package refers to its stored file through FileID, and that file is filed
                // under the 'Vendor' category.
                Assert.Equal((file.FileID, "Vendor"), (package.FileID, file.Category));
            }
            finally
            {
                File.Delete(withContent);
                File.Delete(withoutContent);
                Directory.Delete(packageFolder, true);
                // Setup unpacks each package into the temp folder, under the package's vendor name.
                foreach (var unpacked in new[] { "Acme", "Broken" }.Select(name => Path.Combine(Path.GetTempPath(), name)).Where(Directory.Exists))
                {
                    Directory.Delete(unpacked, true);
                }
                // The imported package also leaves a zip in the temp folder, named after its
                // PackageId.
                File.Delete(Path.Combine(Path.GetTempPath(), "acme-pkg.zip"));
            }
        }

        [Fact]
        public void ResetGivesTheComputerANewLicensingIdentity()
        {
            WriteConnection();
            // Each /r stores a new LicenseInstanceId, so two runs must give different values, and
            // the first must not be null.
            Assert.Equal(0, IpPbxConfigTests.Run("/r").ExitCode);
            var first = Store.Read<string>("LicenseInstanceId");
            Assert.Equal(0, IpPbxConfigTests.Run("/r").ExitCode);
            Assert.NotNull(first);
            Assert.NotEqual(first, Store.Read<string>("LicenseInstanceId"));
        }

        [Fact]
        public void AnImportedFileIsExportedWithTheSameBytes()
        {
            WriteConnection();
            var file = Path.Combine(this.folder, "notes.txt");
            // The bytes include 0 and 255, so any text conversion on the way in or out would
            // change them.
            File.WriteAllBytes(file, new byte[] { 0, 1, 2, 255 });
            Assert.Equal(1, IpPbxConfigTests.Run("/importFile", Path.Combine(this.folder, "missing.txt")).ExitCode);
            Assert.Equal(0, IpPbxConfigTests.Run("/importFile", file).ExitCode);

            // The trailing separator marks the location as a folder, and the exported file keeps
            // its stored name.
            var location = Path.Combine(this.folder, "out") + Path.DirectorySeparatorChar;
            Assert.Equal(0, IpPbxConfigTests.Run("/exportFile", "notes.txt", "/exportLocation", location).ExitCode);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(location, "notes.txt")));
            Assert.Equal(1, IpPbxConfigTests.Run("/exportFile", "missing.txt", "/exportLocation", location).ExitCode);
        }

        [Fact]
        public void VpnServerSetupKeepsItsCertificateAndRefusesABadEndpoint()
        {
            // 99999 is outside 1 to 65535, so setup exits with 2 and stores no server config.
            var (exitCode, output) = IpPbxConfigTests.Run("/vpnSrvSetup", "PublicHost=vpn.example.test;PublicPort=99999;Protocol=udp");
            Assert.Equal(2, exitCode);
            Assert.Contains("PublicPort must be a number from 1 to 65535", output);
            Assert.Null(Store.Read<OpenVpnServerConfig>(OpenVpnServerConfig.StoreKey));

            var endpoint = "PublicHost=vpn.example.test;PublicPort=1194;Protocol=udp";
            // A second setup run that writes to another file must export the same chain, so the
            // certificates created on the first run are reused.
            Assert.Equal(0, IpPbxConfigTests.Run("/vpnSrvSetup", endpoint, "/certLocation", Path.Combine(this.folder, "first.p12")).ExitCode);
            Assert.Equal(0, IpPbxConfigTests.Run("/vpnSrvSetup", endpoint, "/certLocation", Path.Combine(this.folder, "second.p12")).ExitCode);
            var chain = ReadChain(Path.Combine(this.folder, "first.p12"));
            Assert.Equal(chain, ReadChain(Path.Combine(this.folder, "second.p12")));
            // The chain has two certificates: the server's own and its root.
            Assert.Equal(2, chain.Length);
            Assert.True(PhoneRemoteFunctionality());
        }

        [Fact]
        public void VpnServerUpdateWritesTheCertificateAndTheRevocationListOfItsRoot()
        {
            // Before any setup, /vpnSrvUpdate fails with 1. After setup, running it without
            // /certLocation is a usage error, exit code 2.
            Assert.Equal(1, IpPbxConfigTests.Run("/vpnSrvUpdate", "/certLocation", this.folder).ExitCode);
            IpPbxConfigTests.Run("/vpnSrvSetup", "PublicHost=vpn.example.test;PublicPort=443;Protocol=tcp");
            Assert.Equal(2, IpPbxConfigTests.Run("/vpnSrvUpdate").ExitCode);

            Assert.Equal(0, IpPbxConfigTests.Run("/vpnSrvUpdate", "/certLocation", this.folder).ExitCode);
            // Index 1 is the root, because ReadChain puts the file's own certificate first.
            var root = ReadChain(Path.Combine(this.folder, "OpenVpnServer.p12"))[1];
            var crl = new X509CrlParser().ReadCrl(File.ReadAllBytes(Path.Combine(this.folder, "OpenVpnServer.crl.pem")));
            // Verify throws unless the CRL was signed with the root's key. A newly written CRL
            // revokes nothing, so its list of revoked certificates is null.
            crl.Verify(root.GetPublicKey());
            Assert.Equal(root.SubjectDN, crl.IssuerDN);
            Assert.Null(crl.GetRevokedCertificates());
        }

        [Fact]
        public void VpnServerUninstallTurnsTheRemoteFunctionalityForPhoneDevicesOff()
        {
            IpPbxConfigTests.Run("/vpnSrvSetup", "PublicHost=vpn.example.test;PublicPort=1194;Protocol=udp");
            // Uninstall must clear the flag that setup turned on in the stored server config.
            Assert.Equal(0, IpPbxConfigTests.Run("/vpnSrvUninstall").ExitCode);
            Assert.False(PhoneRemoteFunctionality());
        }
    }
}
