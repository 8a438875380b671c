// Stand-in for the CDS entity of the remote connector configuration: whether remote access is on and
// its authentication and connector endpoints, stored by the stand-in under "RemoteConnectorConfig".
using System;
using System.Collections.Generic;

namespace IpPbx.Configuration.Model.Entities
{
    /// <summary>
    /// How the remote connector's root and server certificates are had; the task file names the
    /// modes auto and manual.
    /// </summary>
    public enum CertificateMode
    {
        Automatic,
        Manual,
    }

    public class EndPoint
    {
        public string Host { get; set; } = string.Empty;

        public int Port { get; set; }
    }

    public class RemoteConnectorConfig
    {
        public const string StoreKey = "RemoteConnectorConfig";

        public bool Enabled { get; set; }

        public EndPoint AuthenticationEndpoint { get; set; } = new EndPoint();

        public EndPoint ConnectorEndpoint { get; set; } = new EndPoint();

        public DateTime? ClientCertificateExpirationDate { get; set; }

        public CertificateMode CertificateMode { get; set; }

        public bool CreateClientCertificatesAutomatically { get; set; }

        /// <summary>
        /// Thumbprints of the root and server certificates in the LocalMachine\My store.
        /// </summary>
        public string RootCertificateThumbprint { get; set; }

        public string ServerCertificateThumbprint { get; set; }

        /// <summary>
        /// The distinct host names of both endpoints.
        /// </summary>
        public List<string> GetFqdnList()
        {
            var list = new List<string>();
            foreach (var host in new[] { this.AuthenticationEndpoint?.Host, this.ConnectorEndpoint?.Host })
            {
                if (!string.IsNullOrWhiteSpace(host) && !list.Contains(host))
                {
                    list.Add(host);
                }
            }
            return list;
        }
    }
}
