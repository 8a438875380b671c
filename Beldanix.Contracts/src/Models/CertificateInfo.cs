/*
 * Describes a certificate: name, thumbprint, issuer, X509 store name and location, expiry as a
 * DateTimeOffset, and InstallationState values keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Beldanix.Contracts.Models
{
    public class CertificateInfo
    {
        public string Name { get; set; }
        public string Thumbprint { get; set; }
        public string Issuer { get; set; }
        public StoreName StoreName { get; set; }
        public StoreLocation StoreLocation { get; set; }
        public DateTimeOffset ValidUntil { get; set; }

        public Dictionary<string, InstallationState> InstallationStates { get; set; }
    }
}
