// Stand-in for the CDS entity of the OpenVPN server of the phone clients: its public endpoint,
// whether the remote functionality for phone devices is on, and its root and server certificates
// (PKCS#12 with their keys, no password), stored by the stand-in under "OpenVpnServerConfig".
namespace IpPbx.Configuration.Model.Entities
{
    public class OpenVpnServerConfig
    {
        public const string StoreKey = "OpenVpnServerConfig";

        public string PublicHost { get; set; }

        public int PublicPort { get; set; }

        public string Protocol { get; set; }

        public bool PhoneRemoteFunctionality { get; set; }

        public byte[] RootCertificate { get; set; }

        /// <summary>
        /// The server certificate with its key, followed by its root.
        /// </summary>
        public byte[] ServerCertificate { get; set; }
    }
}
