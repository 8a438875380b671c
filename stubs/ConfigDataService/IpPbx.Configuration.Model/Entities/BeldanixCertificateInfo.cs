// Stand-in for the CDS entity of the Beldanix (connectivity) certificate of a server profile and the
// installation state per service, stored by the stand-in under "BeldanixCertificateInfo/<profile>".
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IpPbx.Configuration.Model.Entities
{
    public enum InstallationState
    {
        Started,
        InProcess,
        Completed,
        NotInstalled,
        Failed,
    }

    public class BeldanixCertificateInfo
    {
        public string Name { get; set; }

        public string ThumbPrint { get; set; }

        public string Issuer { get; set; }

        public StoreName StoreName { get; set; }

        public StoreLocation StoreLocation { get; set; }

        public DateTimeOffset ValidUntil { get; set; }

        public Dictionary<string, InstallationState> InstallationStates { get; set; } = new Dictionary<string, InstallationState>();
    }
}
