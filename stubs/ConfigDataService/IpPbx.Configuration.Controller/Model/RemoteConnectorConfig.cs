// Stand-in for the CDS remote connector configuration (its public endpoints), stored by the
// stand-in under "RemoteConnectorConfig".
using System;
using System.Collections.Generic;

namespace IpPbx.Configuration.Controller.Model
{
    public class RemoteConnectorEndpoint
    {
        public string Host { get; set; }

        public int Port { get; set; }
    }

    public class RemoteConnectorConfig
    {
        public const string StoreKey = "RemoteConnectorConfig";

        public bool Enabled { get; set; }

        public RemoteConnectorEndpoint AuthenticationEndpoint { get; set; } = new RemoteConnectorEndpoint();

        public RemoteConnectorEndpoint ConnectorEndpoint { get; set; } = new RemoteConnectorEndpoint();

        public DateTime? ClientCertificateExpirationDate { get; set; }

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
