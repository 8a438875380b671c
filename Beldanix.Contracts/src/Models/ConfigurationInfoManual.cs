/*
 * Input for manual mode: servername, certificate file string, and its password as a SecureString.
 */
using System.Security;

namespace Beldanix.Contracts.Models
{
    public class ConfigurationInfoManual
    {
        public string Servername { get; set; }
        public string CertFile { get; set; }
        public SecureString Password { get; set; }
    }
}
