/*
 * Drives the command-line verbs end to end, as a user would run them. Each test hands an argument
 * array to a fresh CommandlineParser over a new CommandlineEngine. It then checks the exit code
 * and the log messages, which are captured because this class is itself the Serilog sink. It also
 * checks what lands in the temporary CDS store file, the LocalMachine certificate store, the HTTP
 * SSL bindings and the registry. The constructor points the store, the OEM setting and the global
 * logger at per-test values, and Dispose undoes them. In the cases asserted here, exit code 0
 * means success and 3 means a refused command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.CommandLine;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Beldanix.Adapter.CDSAccess;
using Beldanix.Cli;
using Beldanix.Contracts.Models;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;
using BeldanixConfiguration = IpPbx.Configuration.Model.Entities.BeldanixConfiguration;
using InstallationState = Beldanix.Contracts.Models.InstallationState;
using CertificateMode = Beldanix.Contracts.Models.CertificateMode;

namespace Tests
{
    /// <summary>
    /// The CLI verbs as a user runs them: the parser over the real engine (the composition root),
    /// on a temporary CDS store.
    /// </summary>
    [Collection("Store")]
    public class BeldanixCliTests : IDisposable, ILogEventSink
    {
        /// <summary>
        /// Rendered text of each event at Information or above logged while the test runs;
        /// assertions search it with Contains.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Random names per instance, so each test gets its own store and PFX file; Dispose deletes
        /// both.
        /// </summary>
        private readonly string storeFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
        private readonly string pfxFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pfx");
        // The registry and the certificate store are the machine's: the product's registry values lie
        // under an OEM name of this test, and what the verbs put into the store is taken out again.
        private readonly string oemName = "VelvodexTest" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Thumbprints of the certificates MakePfx produced; Dispose removes these from
        /// LocalMachine\My because the verbs may have imported them there.
        /// </summary>
        private readonly List<string> thumbprints = new List<string>();
        /// <summary>
        /// True only when RegisterCdsService created the service key itself, so Dispose never
        /// deletes a key the machine already had.
        /// </summary>
        private bool cdsServiceRegistered;
        private const string CdsServiceKey = @"SYSTEM\CurrentControlSet\Services\IpPbxCDS";
        /// <summary>
        /// CDS key of the main configuration; tests read it back to see whether a refused verb
        /// wrote anything.
        /// </summary>
        private const string ConfigurationKey = "BeldanixConfiguration/IpPbxServer";

        public BeldanixCliTests()
        {
            // Set before the first verb runs, so every CDS read and write in this test goes to the
            // temporary file.
            Store.FileName = this.storeFile;
            // Moves the product's registry values under SOFTWARE\<oemName>, which Dispose deletes.
            Beldanix.Cli.Properties.Settings.Default["OEMName"] = this.oemName;
            // Routes the static Serilog logger into Emit, so log output becomes the messages list;
            // lower levels such as Debug are not captured.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Information().WriteTo.Sink(this).CreateLogger();
        }

        /// <summary>
        /// RenderMessage fills the template's properties in, so assertions match the text a user
        /// would see.
        /// </summary>
        void ILogEventSink.Emit(LogEvent logEvent) => this.messages.Add(logEvent.RenderMessage());

        public void Dispose()
        {
            // Detaches this instance from the static logger first, so later logging never reaches
            // this disposed test.
            Log.Logger = Logger.None;
            // Certificates bound to HTTP SSL ports are removed too, since self-signed provisioning
            // creates certificates whose thumbprints the test never learns.
            var bound = SWConfigDataSharedLib.Config.HttpConfig.Read().SslBindings;
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                foreach (var thumbprint in this.thumbprints.Concat(bound.Select(b => b.Thumbprint)))
                {
                    // validOnly false lets Find return expired certificates as well, such as the
                    // one MakePfx(-1) makes; an absent thumbprint yields an empty collection and
                    // removes nothing.
                    store.RemoveRange(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
                }
            }

            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // false suppresses the exception when no verb ever created the key.
                localMachine.DeleteSubKeyTree(@"SOFTWARE\" + this.oemName, false);
                if (this.cdsServiceRegistered)
                {
                    localMachine.DeleteSubKeyTree(CdsServiceKey, false);
                }
            }

            // File.Delete does not throw for a missing file, so tests that never made a PFX still
            // dispose cleanly.
            File.Delete(this.storeFile);
            File.Delete(this.pfxFile);
        }

        private void RegisterCdsService()
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var existing = localMachine.OpenSubKey(CdsServiceKey))
                {
                    // Records whether the key was absent before creating it; if the service
                    // already exists the flag stays false and the key survives Dispose.
                    this.cdsServiceRegistered = existing == null;
                }

                // Only the key's existence matters; it is disposed at once with no values written.
                localMachine.CreateSubKey(CdsServiceKey).Dispose();
            }
        }

        /// <summary>
        /// A PFX file with a certificate for pbx.example and its private key, protected by "secret",
        /// valid until the given number of days from now.
        /// </summary>
        private string MakePfx(int validDays = 365)
        {
            // A 2048-bit RSA pair signs its own certificate, with subject and issuer both
            // CN=pbx.example, matching the server name the tests configure.
            var random = new SecureRandom();
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new KeyGenerationParameters(random, 2048));
            var keyPair = keyPairGenerator.GenerateKeyPair();
            var name = new X509Name("CN=pbx.example");
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // Starting 30 days back keeps a negative validDays meaningful: MakePfx(-1) yields
            // validity from 30 days ago until yesterday, an expired certificate.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-30));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(validDays));
            generator.SetPublicKey(keyPair.Public);
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random));

            var pkcs12 = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
            pkcs12.SetKeyEntry("pbx.example", new AsymmetricKeyEntry(keyPair.Private), new[] { new X509CertificateEntry(certificate) });
            // File.Create overwrites, so pfxFile always holds only the latest certificate, stored
            // under alias pbx.example with a one-element chain.
            using (var stream = File.Create(this.pfxFile))
            {
                pkcs12.Save(stream, "secret".ToCharArray(), random);
            }

            // The thumbprint is computed from the DER bytes, as the certificate store and SSL
            // bindings report it; Last returns the entry just added.
            this.thumbprints.Add(new X509Certificate2(certificate.GetEncoded()).Thumbprint);
            return this.thumbprints.Last();
        }

        /// <summary>
        /// The verb of the VelvodexON DNS group, found by its description in the parser's commands.
        /// </summary>
        private static string DnsVerb()
        {
            using (var engine = new CommandlineEngine())
            {
                // The root command sits in a private field and is read by reflection, so the test
                // finds verbs that help omits; the parser and engine exist only for this lookup.
                var root = (RootCommand)typeof(CommandlineParser).GetField("_rootCommand", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new CommandlineParser(engine));
                // Single throws unless exactly one command has this description, so a missing or
                // duplicated group fails the calling test.
                return root.Children.OfType<Command>().Single(command => command.Description == "Commands using VelvodexON DNS.").Name;
            }
        }

        private int Run(params string[] args)
        {
            // A new engine per call, disposed afterwards, so an earlier verb reaches later ones
            // only through the store, registry and certificate store.
            using (var engine = new CommandlineEngine())
            {
                return new CommandlineParser(engine).Parse(args);
            }
        }

        private string RunWithConsole(out int exitCode, params string[] args)
        {
            var console = new StringWriter();
            // Both writers are saved and restored in finally, so a throwing verb never leaves the
            // console redirected for other tests.
            var (output, error) = (Console.Out, Console.Error);
            Console.SetOut(console);
            // Errors share the writer, so help and parse errors come back as one string in output
            // order.
            Console.SetError(console);
            try
            {
                exitCode = this.Run(args);
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }

            return console.ToString();
        }

        [Fact]
        public void HelpListsThePublicVerbsAndAnUnknownVerbIsAParseError()
        {
            var help = this.RunWithConsole(out var exitCode, "--help");
            Assert.Equal(0, exitCode);
            foreach (var verb in new[] { "show", "configure", "unregister", "reset" })
            {
                // Help lists each verb indented by two spaces and followed by a space, so a word
                // inside some description does not match.
                Assert.Contains("  " + verb + " ", help);
            }

            // These verbs exist (the DNS one is found through the parser itself) but must stay out
            // of help.
            foreach (var expertVerb in new[] { "install", DnsVerb(), "renew-letsencrypt" })
            {
                Assert.DoesNotContain(expertVerb, help);
            }

            var error = this.RunWithConsole(out exitCode, "frobnicate");
            Assert.NotEqual(0, exitCode);
            // The unknown verb fails with the parser's error on the console, not in the log.
            Assert.Contains("Unrecognized command or argument 'frobnicate'", error);
        }

        [Fact]
        public void ShowConfigurationPrintsTheStoredConfigurationAndRemoteConnector()
        {
            Store.Write("BeldanixConfiguration/IpPbxServer", new BeldanixConfiguration { ServerName = "pbx.example", ServerNameMode = BeldanixServerNameMode.Manual, TlsCertificateMode = BeldanixCertificateMode.Manual });

            Assert.Equal(0, this.Run("show", "configuration"));
            // Show logs each section as one message, so one predicate checks several fields of the
            // same block.
            Assert.Contains(this.messages, m => m.StartsWith("BELDANIX configuration:") && m.Contains("\"pbx.example\"") && m.Contains("TLS Certificate Mode:         Manual"));
            Assert.Contains(this.messages, m => m.StartsWith("RemoteConnector configuration:") && m.Contains("Enable Remote Access:         False"));
        }

        [Fact]
        public void RemoteConnectorEnableNeedsHostsAndDisableIsStored()
        {
            // With an empty store, enabling is refused with exit 3 because no hosts are known.
            Assert.Equal(3, this.Run("configure", "remoteconnector", "enable"));
            Assert.Contains("Cannot enable remote access without valid Authentication and RemoteConnector Server Hosts!", this.messages);

            Store.Write("RemoteConnectorConfig", new RemoteConnectorConfig
            {
                Enabled = true,
                AuthenticationEndpoint = new EndPoint { Host = "auth.example", Port = 9101 },
                ConnectorEndpoint = new EndPoint { Host = "rc.example", Port = 16203 },
            });
            Assert.Equal(0, this.Run("configure", "remoteconnector", "disable"));
            Assert.Equal(0, this.Run("show", "configuration"));
            // Disable only turns Enabled off; the stored endpoints remain and are printed as
            // "host":port.
            Assert.Contains(this.messages, m => m.Contains("Enable Remote Access:         False") && m.Contains("\"auth.example\":9101"));
        }

        [Theory]
        [InlineData("configure automatic -e a@b.example")]
        [InlineData("{dns} update")]
        [InlineData("{dns} challenge add -t x")]
        [InlineData("{dns} challenge remove")]
        [InlineData("renew-letsencrypt")]
        [InlineData("unregister -y")]
        public void OnlineLicensingVerbsAreRefusedWithoutOnlineLicensing(string verb)
        {
            // InlineData needs constants, so the DNS verb's name is substituted at run time before
            // splitting on spaces; "{dns} challenge add -t x" becomes five arguments.
            Assert.Equal(3, this.Run(verb.Replace("{dns}", DnsVerb()).Split(' ')));
            Assert.Contains("For this command Velvodex Online Licensing must be used.", this.messages);
            // The refusal comes before any write, so the main configuration key stays absent.
            Assert.Null(Store.Read<BeldanixConfiguration>(ConfigurationKey));
        }

        [Fact]
        public void RemoteConnectorAccessKeepsWhatIsNotGivenAndRefusesBadValues()
        {
            Assert.Equal(0, this.Run("configure", "remoteconnector", "access", "-ah", "auth.example", "-ap", "9101", "-rh", "rc.example", "-rp", "16203"));
            // Only the connector port is given; the hosts and authentication port from the
            // previous call must survive.
            Assert.Equal(0, this.Run("configure", "remoteconnector", "access", "-rp", "16204"));
            // Snapshot after the valid calls, compared byte for byte after the refused ones.
            var stored = File.ReadAllText(this.storeFile);

            Assert.Equal(3, this.Run("configure", "remoteconnector", "access", "-rh", "bad host!"));
            // 70000 lies above the largest TCP port, 65535, so it is refused like the malformed
            // host.
            Assert.Equal(3, this.Run("configure", "remoteconnector", "access", "-ap", "70000"));
            Assert.Equal(stored, File.ReadAllText(this.storeFile));
            // Enabling now succeeds because both hosts are stored.
            Assert.Equal(0, this.Run("configure", "remoteconnector", "enable"));
            Assert.Equal(0, this.Run("show", "configuration"));
            Assert.Contains(this.messages, m => m.Contains("Enable Remote Access:         True") && m.Contains("\"auth.example\":9101") && m.Contains("\"rc.example\":16204"));
        }

        [Fact]
        public void RemoteConnectorAccessInSelfSignedModeProvisionsANewCdsCertificate()
        {
            // Creates the CDS service key first, so provisioning sees an installed CDS.
            this.RegisterCdsService();
            Store.Write(ConfigurationKey, new BeldanixConfiguration { ServerName = "pbx.example", ServerNameMode = BeldanixServerNameMode.Ip, TlsCertificateMode = BeldanixCertificateMode.SelfSigned });

            // An authentication host other than the configured server name is refused in
            // self-signed mode, and port 9101 stays without a certificate.
            Assert.Equal(3, this.Run("configure", "remoteconnector", "access", "-ah", "auth.example", "-rh", "rc.example", "-ap", "9101", "-rp", "16203"));
            Assert.Null(SWConfigDataSharedLib.Config.HttpConfig.GetSslCertificate(9101, out _, out _));

            Assert.Equal(0, this.Run("configure", "remoteconnector", "access", "-ah", "pbx.example", "-rh", "rc.example", "-ap", "9101", "-rp", "16203"));
            var certificate = SWConfigDataSharedLib.Config.HttpConfig.GetSslCertificate(9101, out _, out _);
            // The generated certificate carries the server name in the extension read by its OID,
            // and the same certificate is bound to 9100 as well.
            Assert.Contains("pbx.example", certificate.Extensions["2.5.29.17"].Format(false));
            Assert.Equal(certificate.Thumbprint, SWConfigDataSharedLib.Config.HttpConfig.GetSslCertificate(9100, out _, out _).Thumbprint);
        }

        [Fact]
        public void InstallCertificateProvisionsTheCdsAndShowCertificatePrintsIt()
        {
            var thumbprint = this.MakePfx();
            // The wrong password is refused with exit 3.
            Assert.Equal(3, this.Run("install", "certificate", "-c", this.pfxFile, "-p", "wrong"));
            Assert.Equal(0, this.Run("install", "certificate", "-c", this.pfxFile, "-p", "secret"));
            Assert.Equal(0, this.Run("show", "certificate"));
            // Without the service key both services report NotInstalled, yet show still prints the
            // installed certificate by its thumbprint.
            Assert.Contains(this.messages, m => m.Contains(thumbprint) && m.Contains("ConfigDataStore: NotInstalled") && m.Contains("EmailService: NotInstalled"));

            this.RegisterCdsService();
            // Installing again once the service key exists binds this certificate to port 9101.
            Assert.Equal(0, this.Run("install", "certificate", "-c", this.pfxFile, "-p", "secret"));
            Assert.Equal(thumbprint, SWConfigDataSharedLib.Config.HttpConfig.GetSslCertificate(9101, out _, out _).Thumbprint);
            // The CDS certificate in use makes the phones fetch their provisioning again, over HTTPS.
            var provisioning = Store.Read<SWConfigDataClientLib.Proxies.DCF.DcfProvisioning>("DcfProvisioning");
            Assert.NotEqual(default(DateTime), provisioning.PhonesNotified);
            Assert.StartsWith("https://", provisioning.ProvisioningUrl);
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var beldanixKey = localMachine.OpenSubKey(@"SOFTWARE\" + this.oemName + @"\Beldanix"))
            {
                // The thumbprint is also kept in the registry under the OEM name set in the
                // constructor.
                Assert.Equal(thumbprint, beldanixKey.GetValue("CertificateThumbprint"));
            }
        }

        [Fact]
        public void ConfigureManualStoresManualModesAndRefusesAnExpiredOrProtectedFileWithoutPassword()
        {
            this.MakePfx(-1);
            // The expired certificate is refused even though the password is right.
            Assert.Equal(3, this.Run("configure", "manual", "-n", "pbx.example", "-f", this.pfxFile, "-p", "secret"));
            Assert.Contains("Your certificate is no longer valid!", this.messages);
            // A fresh valid PFX overwrites the expired one in the same file.
            this.MakePfx();
            Assert.Equal(3, this.Run("configure", "manual", "-n", "pbx.example", "-f", this.pfxFile));
            Assert.Contains("Your certificate is password protected. Please add password option!", this.messages);
            // Neither refusal stored a configuration.
            Assert.Null(Store.Read<BeldanixConfiguration>(ConfigurationKey));

            Assert.Equal(0, this.Run("configure", "manual", "-n", "pbx.example", "-f", this.pfxFile, "-p", "secret"));
            Assert.Equal(0, this.Run("show", "configuration"));
            Assert.Contains(this.messages, m => m.Contains("Servername Mode:              Manual") && m.Contains("TLS Certificate Mode:         Manual"));
            Assert.Contains(this.messages, m => m.Contains("\"pbx.example\":9101"));
        }

        [Fact]
        public void ResetIsCancelledByNoAndWithYesRemovesConfigurationAndCertificate()
        {
            this.MakePfx();
            Assert.Equal(0, this.Run("configure", "manual", "-n", "pbx.example", "-f", this.pfxFile, "-p", "secret"));
            var input = Console.In;
            // The prompt reads N from this reader; the original reader is restored in finally.
            Console.SetIn(new StringReader("N\n"));
            try
            {
                // Declining gives exit 3 and leaves the configuration in place.
                Assert.Equal(3, this.Run("reset"));
            }
            finally
            {
                Console.SetIn(input);
            }

            Assert.NotNull(Store.Read<BeldanixConfiguration>(ConfigurationKey));
            // -y answers the prompt in advance, so no input is read.
            Assert.Equal(0, this.Run("reset", "-y"));
            Assert.Null(Store.Read<BeldanixConfiguration>(ConfigurationKey));
            Assert.Null(Store.Read<BeldanixCertificateInfo>("BeldanixCertificateInfo/IpPbxServer"));
            Assert.Contains(this.messages, m => m.StartsWith("Velvodex Connectivity Setup Tool configuration successfully set to default."));
        }

        [Fact]
        public void ModesAndInstallationStatesReadBackAsTheContractsMembers()
        {
            // The adapter is used directly, without the CLI, to check how stored entity values map
            // to the contract enums.
            var libManagerAccess = new LibManagerAccess(Logger.None);
            libManagerAccess.PrepareTrusted();
            var adapter = new BeldanixConfigurationAdapter(Logger.None, libManagerAccess);
            (ServernameMode, CertificateMode) ReadModes()
            {
                var configuration = adapter.GetBeldanixConfigurationAsync(null, CancellationToken.None).Result.Value;
                return (configuration.ServernameMode, configuration.TlsCertificateMode);
            }

            // An empty store reads back as Unknown for both modes.
            Assert.Equal((ServernameMode.Unknown, CertificateMode.Unknown), ReadModes());

            foreach (var (servernameMode, certificateMode) in new[] { (ServernameMode.Automatic, CertificateMode.Automatic), (ServernameMode.Manual, CertificateMode.Manual) })
            {
                adapter.SetServernameModeAsync(servernameMode, null, CancellationToken.None).Wait();
                adapter.SetTlsCertificateModeAsync(certificateMode, null, CancellationToken.None).Wait();
                Assert.Equal((servernameMode, certificateMode), ReadModes());
            }

            // As the database setup seeds a new system, and the mode of generated LDAPS certificates.
            foreach (var seeded in new[] { BeldanixCertificateMode.SelfSigned, BeldanixCertificateMode.Auto })
            {
                Store.Write(ConfigurationKey, new BeldanixConfiguration { ServerNameMode = BeldanixServerNameMode.Ip, TlsCertificateMode = seeded });
                // Both seeded modes, SelfSigned and Auto, read back as SelfSigned, and the Ip name
                // mode as PublicIpAddress.
                Assert.Equal((ServernameMode.PublicIpAddress, CertificateMode.SelfSigned), ReadModes());
            }

            var states = new Dictionary<string, InstallationState> { ["A"] = InstallationState.Installed, ["B"] = InstallationState.NotInstalled, ["C"] = InstallationState.InstallationFailed };
            adapter.SetCertificateInfoAsync(new CertificateInfo { StoreName = StoreName.My, StoreLocation = StoreLocation.LocalMachine, InstallationStates = states }, null, CancellationToken.None).Wait();
            // xUnit compares dictionaries by keys and values, so all three states must round-trip.
            Assert.Equal(states, adapter.GetBeldanixCertificateInfoAsync(null, CancellationToken.None).Result.Value.InstallationStates);
        }
    }
}
