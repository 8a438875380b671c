// Stand-in for the CDS model of the online DNS registration of a server profile.
using System;

namespace IpPbx.Configuration.Model.Info
{
    [Flags]
    public enum DnsRegistrationState
    {
        None = 0,
        DnsRegistrationStateSet = 1,
        DnsChallengeStateSet = 2,
    }

    public class DnsRegistration
    {
        public string ServerName { get; set; }

        public string PublicIpAddress { get; set; }

        public DnsRegistrationState State { get; set; }
    }
}
