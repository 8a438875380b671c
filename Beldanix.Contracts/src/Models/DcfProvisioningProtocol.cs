/*
 * Provisioning protocols; None, first, is the default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum DcfProvisioningProtocol
    {
        None,
        Http,
        Https,
        Tftp,
    }
}
