/*
 * Input for automatic mode: an IP address and Let's Encrypt email.
 */
namespace Beldanix.Contracts.Models
{
    public class ConfigurationInfoAutomatic
    {
        public string IpAddress { get; set; }
        public string LetsEncryptEmailAddress { get; set; }
    }
}
