// Stand-in for the CDS client library's admin facade views: the administrative profiles (of the
// store list "AdminProfiles"), the connected sites (of the store list "Sites") and the remote
// connector's certificate information.
using System.Collections.Generic;

namespace SWConfigDataClientLib.Proxies.Admin
{
    public class AdminProfileEntry
    {
        public int AdminProfileID { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }

    public class AdminProfilesView : List<AdminProfileEntry>
    {
        public List<AdminProfileEntry> CreateSortableFilterCollection() => new List<AdminProfileEntry>(this);
    }

    public class ConnectedSiteEntry
    {
        public int ConnectedIpPbxID { get; set; }

        public bool IsLocalSite { get; set; }
    }

    public class RemoteConnectorCertificateInfo
    {
        public bool RootCert { get; set; }

        public bool ManagedCertificateSecurity { get; set; }

        public int NumberUserClientCerts { get; set; }
    }
}
