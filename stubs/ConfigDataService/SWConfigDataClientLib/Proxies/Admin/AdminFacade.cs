// Stand-in for the CDS admin facade: the Beldanix configuration and certificate info of the server
// profile, the control center configuration and admin users, the mail server configuration, the
// administrative profiles, users' log-ins, the connected sites and the remote connector's
// certificates (in LocalMachine\My), served from the stand-in's store file; and the online DNS
// registration, which this system cannot reach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using ConfigDataService.StandIn;
using IpPbx.Certificate;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Info;
using SWConfigDataLib.Datamanager;
using SWConfigDataLib.Factories;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib.Proxies.Admin
{
    public class AdminFacade
    {
        /// <summary>
        /// The profile of this server, the one the setters without a profile change.
        /// </summary>
        private const string ServerProfile = "IpPbxServer";
        private const string AdminUsersKey = AdminUser.StoreKey;
        private const string ControlCenterConfigurationKey = "ControlCenterConfiguration";

        public int Timeout { get; set; }

        public int AddAdminUser(string windowsIdentity, string name)
        {
            var users = Store.Update<List<AdminUser>>(AdminUsersKey, list =>
            {
                // An identity already registered keeps its id.
                if (!list.Any(u => string.Equals(u.Account, windowsIdentity, StringComparison.OrdinalIgnoreCase)))
                {
                    list.Add(new AdminUser { UserId = AdminUser.UserIdFor(list, windowsIdentity), Account = windowsIdentity, Name = name });
                }
            });
            return users.First(u => string.Equals(u.Account, windowsIdentity, StringComparison.OrdinalIgnoreCase)).UserId;
        }

        internal int FindAdminUserId(string windowsIdentity)
        {
            var users = Store.Read<List<AdminUser>>(AdminUsersKey) ?? new List<AdminUser>();
            return users.FirstOrDefault(u => string.Equals(u.Account, windowsIdentity, StringComparison.OrdinalIgnoreCase))?.UserId ?? 0;
        }

        public BeldanixConfiguration GetBeldanixConfiguration(string profile)
        {
            return Store.Read<BeldanixConfiguration>(ConfigurationKey(profile));
        }

        public void RemoveBeldanixConfiguration(string profile)
        {
            Store.Write<BeldanixConfiguration>(ConfigurationKey(profile), null);
        }

        public void SetBeldanixServerNameMode(BeldanixServerNameMode mode)
        {
            Store.Update<BeldanixConfiguration>(ConfigurationKey(ServerProfile), c => c.ServerNameMode = mode);
        }

        public void SetBeldanixDnsInfo(string serverName, string publicIpAddress)
        {
            Store.Update<BeldanixConfiguration>(ConfigurationKey(ServerProfile), c =>
            {
                c.ServerName = serverName;
                c.PublicIpAddress = publicIpAddress;
            });
        }

        public void SetBeldanixLetsEncryptEmail(string email)
        {
            Store.Update<BeldanixConfiguration>(ConfigurationKey(ServerProfile), c => c.LetsEncryptEmail = email);
        }

        public void SetBeldanixTlsCertificateMode(BeldanixCertificateMode mode)
        {
            Store.Update<BeldanixConfiguration>(ConfigurationKey(ServerProfile), c => c.TlsCertificateMode = mode);
        }

        public BeldanixCertificateInfo GetBeldanixCertificateInfo(string profile)
        {
            return Store.Read<BeldanixCertificateInfo>(CertificateInfoKey(profile));
        }

        public void PutBeldanixCertificateInfo(BeldanixCertificateInfo certificateInfo)
        {
            Store.Write(CertificateInfoKey(ServerProfile), certificateInfo);
        }

        public void RemoveBeldanixCertificateInfo(string profile)
        {
            Store.Write<BeldanixCertificateInfo>(CertificateInfoKey(profile), null);
        }

        public ControlCenterConfiguration GetControlCenterConfiguration()
        {
            return Store.Read<ControlCenterConfiguration>(ControlCenterConfigurationKey) ?? new ControlCenterConfiguration();
        }

        public void PutControlCenterConfiguration(ControlCenterConfiguration configuration)
        {
            Store.Write(ControlCenterConfigurationKey, configuration);
        }

        /// <summary>
        /// The registration the CDS keeps from the last answer of the online DNS service; none on a
        /// system that never reached it.
        /// </summary>
        public DnsRegistration GetDnsRegistration(string profile)
        {
            return Store.Read<DnsRegistration>("DnsRegistration/" + profile);
        }

        public DnsRegistration PushDnsRegistration(string publicIpAddress)
        {
            throw OnlineDnsUnreachable();
        }

        public void RemoveDnsRegistration(string profile)
        {
            throw OnlineDnsUnreachable();
        }

        public DnsRegistration PushDnsChallenge(string token)
        {
            throw OnlineDnsUnreachable();
        }

        public void RemoveDnsChallenge(string profile)
        {
            throw OnlineDnsUnreachable();
        }

        public MailServerConfiguration GetMailServerConfiguration()
        {
            var config = new DMGlobalConfig(null);
            return new MailServerConfiguration
            {
                MailMode = (MailMode)Convert.ToInt32(config.ReadGlobalConfigItem("CDS", "GlobalConfig", "MailMode", 0, false)),
                SmtpServer = config.ReadGlobalConfigItem("CDS", "GlobalConfig", "MailServer") as string,
                SmtpPort = Convert.ToInt32(config.ReadGlobalConfigItem("CDS", "GlobalConfig", "SmtpPort", 0, false)),
                SenderAddress = config.ReadGlobalConfigItem("CDS", "GlobalConfig", "VoiceMailSenderAddress") as string,
                SmtpUserName = config.ReadGlobalConfigItem("Server", "Mail", "SmtpUserName") as string,
                UseSmtpAuthentication = Convert.ToBoolean(config.ReadGlobalConfigItem("Server", "Mail", "UseSmtpAuthentication", false, false)),
                SmtpWithTls = Convert.ToBoolean(config.ReadGlobalConfigItem("Server", "Mail", "SmtpWithTls", false, false)),
            };
        }

        /// <summary>
        /// Stores the configuration; a new password is kept encrypted.
        /// </summary>
        public void PutMailServerConfiguration(MailServerConfiguration configuration)
        {
            var config = new DMGlobalConfig(null);
            config.WriteGlobalConfigItem("CDS", "GlobalConfig", "MailMode", (int)configuration.MailMode);
            config.WriteGlobalConfigItem("CDS", "GlobalConfig", "MailServer", configuration.SmtpServer);
            config.WriteGlobalConfigItem("CDS", "GlobalConfig", "SmtpPort", configuration.SmtpPort);
            config.WriteGlobalConfigItem("CDS", "GlobalConfig", "VoiceMailSenderAddress", configuration.SenderAddress);
            config.WriteGlobalConfigItem("Server", "Mail", "SmtpUserName", configuration.SmtpUserName);
            config.WriteGlobalConfigItem("Server", "Mail", "UseSmtpAuthentication", configuration.UseSmtpAuthentication);
            config.WriteGlobalConfigItem("Server", "Mail", "SmtpWithTls", configuration.SmtpWithTls);
            if (configuration.NewSmtpPasswordSet)
            {
                config.WriteGlobalConfigItem("Server", "Mail", "SmtpPasswordEncrypted", EncryptionCertificateProvider.GetDefault().Encrypt(configuration.NewSmtpPassword ?? string.Empty));
            }
        }

        public AdminProfilesView GetAdminProfilesView()
        {
            var view = new AdminProfilesView();
            view.AddRange(StoreList.Read<AdminProfile>(AdminProfile.StoreKey)
                .Select(x => new AdminProfileEntry { AdminProfileID = x.AdminProfileID, Name = x.Name, DisplayName = x.DisplayName ?? x.Name }));
            return view;
        }

        /// <summary>
        /// The ID of the user with that log-in, 0 when there is none.
        /// </summary>
        public int GetUserIdByLogin(string login)
        {
            return StoreList.Read<User>(User.StoreKey).Find(x => string.Equals(x.Login, login, StringComparison.OrdinalIgnoreCase))?.UserID ?? 0;
        }

        /// <summary>
        /// The sites of the inter-site installation; this server is the local site, registered in
        /// the store when it is not yet.
        /// </summary>
        public List<ConnectedSiteEntry> GetConnectedSites()
        {
            var sites = StoreList.Update<Site>(Site.StoreKey, list =>
            {
                if (!list.Any(x => x.IsLocal))
                {
                    list.Add(new Site { SiteId = StoreList.NextId(list, x => x.SiteId), Name = Dns.GetHostName(), IsLocal = true });
                }
            });
            return sites.Select(x => new ConnectedSiteEntry { ConnectedIpPbxID = x.SiteId, IsLocalSite = x.IsLocal }).ToList();
        }

        public bool IsRootCertificateAvailable()
        {
            return FindCertificate(RemoteConnector().RootCertificateThumbprint) != null;
        }

        public bool IsServerCertificateAvailable()
        {
            return FindCertificate(RemoteConnector().ServerCertificateThumbprint) != null;
        }

        /// <summary>
        /// The stand-in keeps the root's key in the machine store (system managed) and issues no
        /// user client certificates.
        /// </summary>
        public RemoteConnectorCertificateInfo GetRemoteConnectorCertificateInfo()
        {
            var rootCert = this.IsRootCertificateAvailable();
            return new RemoteConnectorCertificateInfo { RootCert = rootCert, ManagedCertificateSecurity = rootCert, NumberUserClientCerts = 0 };
        }

        /// <summary>
        /// Replaces the remote connector's root and server certificates (for the connector
        /// endpoint's host, else this server) with new ones in LocalMachine\My.
        /// </summary>
        public void CreateAllRemoteConnectorCertificates(bool delteAllUserCertificates)
        {
            var config = RemoteConnector();
            var host = string.IsNullOrWhiteSpace(config.ConnectorEndpoint?.Host) ? Dns.GetHostName() : config.ConnectorEndpoint.Host;
            var flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet;
            var generator = new X509CertGenerator();
            generator.SetDistinguishedNames("Remote Connector Root " + host, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null);
            var root = generator.CreateRootCert(flags);
            generator.SetDistinguishedNames(host, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, new List<string> { host });
            var server = generator.CreateServerCert(root, flags, true);
            this.DeleteRootCertificate();
            RemoveCertificate(config.ServerCertificateThumbprint);
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
            store.Add(root);
            store.Add(server);
            store.Close();
            Store.Update<RemoteConnectorConfig>(RemoteConnectorConfig.StoreKey, x =>
            {
                x.RootCertificateThumbprint = root.Thumbprint;
                x.ServerCertificateThumbprint = server.Thumbprint;
            });
        }

        public void DeleteRootCertificate()
        {
            RemoveCertificate(RemoteConnector().RootCertificateThumbprint);
            Store.Update<RemoteConnectorConfig>(RemoteConnectorConfig.StoreKey, x => x.RootCertificateThumbprint = null);
        }

        /// <summary>
        /// Releases the facade; the stand-in holds no connection to give back.
        /// </summary>
        public void FreeForReuse()
        {
        }

        private static RemoteConnectorConfig RemoteConnector() => Store.Read<RemoteConnectorConfig>(RemoteConnectorConfig.StoreKey) ?? new RemoteConnectorConfig();

        private static X509Certificate2 FindCertificate(string thumbprint)
        {
            if (string.IsNullOrEmpty(thumbprint))
            {
                return null;
            }
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            store.Close();
            return found.Count > 0 ? found[0] : null;
        }

        private static void RemoveCertificate(string thumbprint)
        {
            var certificate = FindCertificate(thumbprint);
            if (certificate != null)
            {
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                store.Remove(certificate);
                store.Close();
            }
        }

        private static string ConfigurationKey(string profile) => "BeldanixConfiguration/" + profile;

        private static string CertificateInfoKey(string profile) => "BeldanixCertificateInfo/" + profile;

        /// <summary>
        /// The online DNS service is reached by the CDS over the internet with the online licence,
        /// neither of which exists here.
        /// </summary>
        private static SBaseException OnlineDnsUnreachable()
        {
            return new SBaseException("The online DNS service cannot be reached from this system.");
        }
    }
}
