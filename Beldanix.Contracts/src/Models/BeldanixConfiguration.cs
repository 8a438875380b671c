/*
 * Mutable record of servername, public IP address, Let's Encrypt email, and the servername and TLS
 * certificate modes.
 */
namespace Beldanix.Contracts.Models
{
    public class BeldanixConfiguration
    {
        public string Servername { get; set; }
        public string PublicIpAddress { get; set; }
        public string LetsEncryptEmailAddress { get; set; }
        public ServernameMode ServernameMode { get; set; }
        public CertificateMode TlsCertificateMode { get; set; }
    }
}
