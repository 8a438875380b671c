// Stand-in for the CDS admin facade: the Beldanix configuration and certificate info of the server
// profile, the control center configuration and admin users, served from the stand-in's store file;
// and the online DNS registration, which this system cannot reach.
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Info;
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
                    list.Add(new AdminUser { UserId = list.Count == 0 ? 1 : list.Max(u => u.UserId) + 1, Account = windowsIdentity, Name = name });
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
