/*
 * Result of a DNS registration: public IP address and servername.
 */
namespace Beldanix.Contracts.Models
{
    public class DnsRegistration
    {
        public string PublicIpAddress { get; set; }
        public string Servername { get; set; }
    }
}
