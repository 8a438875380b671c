/*
 * Calls the Setup jobs of the update library and two ConnectionManager helpers directly. The CDS
 * store is a fresh temp file for each test, and the IpPbx connection in the local-machine registry
 * points at localhost. The constructor saves any existing DBData value before writing the test
 * connection. Dispose puts that value back, removes each certificate bound in the stored HTTP
 * config from the machine's personal store, and deletes the store file. Several tests run a job
 * twice to check that its defaults are written only once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using Microsoft.Win32;
using SWConfigDataLib.Datamanager;
using SWConfigDataLib.License;
using SWConfigDataSharedLib.Config;
using SWConfigDataUpdateLib.DataManager;
using SWConfigDataUpdateLib.UpdateDACFx;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of SWConfigDataUpdateLib's Setup over a temp CDS store, with the IpPbx connection in the registry
    /// pointing at this machine, where no SQL Server runs.
    /// </summary>
    [Collection("Store")]
    public class SetupTests : IDisposable
    {
        private const string RegistryCryptKey = "Ippbx ConfigDataStore Configuration";
        /// <summary>
        /// Null when DBData did not exist, which tells Dispose to delete the value instead of
        /// restoring it.
        /// </summary>
        private readonly object savedConnection;

        public SetupTests()
        {
            Store.FileName = Path.Combine(Path.GetTempPath(), "CdsStore-" + Guid.NewGuid().ToString("N") + ".xml");
            SDBConnection.ConnectTimeout = 1;
            using (var key = Registry.LocalMachine.CreateSubKey(SDBConnection.RegistryKeyPath))
            {
                this.savedConnection = key.GetValue("DBData");
            }
            new SDBConnection("Data Source=localhost;Initial Catalog=IpPbx;User ID=pbx;Password=secret").WriteToRegistry(RegistryCryptKey);
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SDBConnection.RegistryKeyPath))
            {
                if (this.savedConnection == null)
                {
                    key.DeleteValue("DBData", false);
                }
                else
                {
                    key.SetValue("DBData", this.savedConnection);
                }
            }
            // Certificates are matched by the thumbprints of the stored SSL bindings. A test that
            // stored no HTTP config removes no certificate.
            var bindings = Store.Read<HttpConfigData>(HttpConfig.StoreKey)?.SslBindings ?? new List<SslBinding>();
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            foreach (var certificate in store.Certificates.Cast<X509Certificate2>().Where(c => bindings.Exists(b => b.Thumbprint == c.Thumbprint)).ToList())
            {
                store.Remove(certificate);
            }
            store.Close();
            File.Delete(Store.FileName);
        }

        [Fact]
        public void EnsureAdminProfileCreatesTheProfileOnce()
        {
            // The second call must not add another profile, and the single profile stored gets ID
            // 1.
            new Setup("127.0.0.1").EnsureAdminProfile("x");
            new Setup("127.0.0.1").EnsureAdminProfile("x");

            var profile = Assert.Single(Store.Read<List<AdminProfile>>(AdminProfile.StoreKey));
            Assert.Equal("x", profile.Name);
            Assert.Equal(1, profile.AdminProfileID);
        }

        [Fact]
        public void ConfigureHttpReservesTheUrlsAndBindsOneNewSelfSignedCertificate()
        {
            // Two HTTPS URL reservations and one HTTP reservation are expected, and both HTTPS
            // ports share the thumbprint of a single certificate.
            Assert.True(new Setup().ConfigureHttp());

            var http = Store.Read<HttpConfigData>(HttpConfig.StoreKey);
            Assert.Equal(new[] { "https://+:9100/ippbx/", "https://+:9101/ippbx/", "http://+:9200/ippbx/" }, http.UrlReservations.Select(x => x.Url));
            Assert.Equal(new[] { 9100, 9101 }, http.SslBindings.Select(x => x.Port));
            Assert.Single(http.SslBindings.Select(x => x.Thumbprint).Distinct());
            // The certificate bound to port 9101 is self-signed: its subject equals its issuer.
            var certificate = HttpConfig.GetSslCertificate(9101, out _, out _);
            Assert.Equal(certificate.Subject, certificate.Issuer);
            Assert.InRange(certificate.NotAfter, DateTime.Today.AddDays(818), DateTime.Today.AddDays(822));
        }

        [Fact]
        public void CheckStaticConfigurationWritesTheDefaultsOnce()
        {
            // The job runs twice, and the asserts below show that each default was stored only
            // once.
            new Setup("127.0.0.1").CheckStaticConfiguration(ServerType.Express);
            new Setup("127.0.0.1").CheckStaticConfiguration(ServerType.Express);

            var beldanix = Store.Read<BeldanixConfiguration>("BeldanixConfiguration/IpPbxServer");
            Assert.Equal((BeldanixServerNameMode.Ip, BeldanixCertificateMode.SelfSigned), (beldanix.ServerNameMode, beldanix.TlsCertificateMode));
            var adminProfiles = Store.Read<List<AdminProfile>>(AdminProfile.StoreKey);
            Assert.Equal(new[] { "IpPbxAdministrator", "none" }, adminProfiles.Select(x => x.Name));
            Assert.Equal(new[] { "IpPbxAdministrator", "IpPbxAdminExMgmt" }, adminProfiles[0].AdminProfileEntries.Select(x => x.APIRoleName));
            var featureProfiles = Store.Read<List<FeatureProfile>>(FeatureProfile.StoreKey);
            // Profile 1 has four features and profile 2 has none. The global items name 1 as the
            // default feature profile and 2 as the empty one. The default admin profile is ID 2,
            // the 'none' profile.
            Assert.Equal(new[] { (1, "Advanced", 4), (2, "Empty", 0) }, featureProfiles.Select(x => (x.FeatureProfileID, x.Name, x.FeatureIDs.Count)));
            var config = new DMGlobalConfig(null);
            Assert.Equal(1, config.ReadGlobalConfigItem("CDS", "GlobalConfig", "DefaultFeatureProfile"));
            Assert.Equal(2, config.ReadGlobalConfigItem("CDS", "GlobalConfig", "DefaultEmptyFeatureProfile"));
            Assert.Equal(2, config.ReadGlobalConfigItem("CDS", "GlobalConfig", "DefaultAdminProfile"));
        }

        [Fact]
        public void CheckStaticConfigurationClearsTwoFactorOnlyForNonAdminProfiles()
        {
            new Setup("127.0.0.1").CheckStaticConfiguration(ServerType.Express);
            var config = new DMGlobalConfig(null);
            var profiles = Store.Read<List<AdminProfile>>(AdminProfile.StoreKey);
            // Turns the two-factor flag on for every admin profile, keyed by display name. The
            // second run must clear it for the 'none' profile only, so the expected values are 1
            // and then 0.
            profiles.ForEach(x => config.WriteGlobalConfigItem("CDS", "STS", "T2A_" + x.DisplayName, 1));

            new Setup("127.0.0.1").CheckStaticConfiguration(ServerType.Express);

            Assert.Equal(new object[] { 1, 0 }, profiles.Select(x => config.ReadGlobalConfigItem("CDS", "STS", "T2A_" + x.DisplayName)));
        }

        [Fact]
        public void ConnectionManagerTakesAnAdapterWithOnlyASelectCommand()
        {
            var connection = new SqlConnection();
            var adapter = new SqlDataAdapter(new SqlCommand("select 1"));

            // Only SelectCommand is set and the other adapter commands are null, yet the call must
            // still give the select command the 60-second timeout.
            new ConnectionManager(ref connection, string.Empty).setCommandTimeout(adapter, 60);

            Assert.Equal(60, adapter.SelectCommand.CommandTimeout);
        }

        [Fact]
        public void ConnectionManagerKeepsTheRowsItSaved()
        {
            var connection = new SqlConnection();
            var table = new DataTable("Items");
            table.Columns.Add("Name");
            table.Rows.Add("a");
            // A newly added row is in the Added state, so the update sends it through the insert
            // command, which is the only command set.
            var adapter = new SqlDataAdapter { InsertCommand = new SqlCommand("insert") };
            // Stands in for the database: the row is taken as written.
            adapter.RowUpdating += (sender, e) => { e.Row.AcceptChanges(); e.Status = UpdateStatus.SkipCurrentRow; };

            new ConnectionManager(ref connection, string.Empty).updateHelperForNoDelete(adapter, table);

            // After the update, the row is still in the table, and its state is Unchanged.
            Assert.Equal(("a", DataRowState.Unchanged), Assert.Single(table.Rows.Cast<DataRow>().Select(x => ((string)x["Name"], x.RowState))));
        }
    }
}
