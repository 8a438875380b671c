/*
 * Service identifiers; ConfigDataStore, not Unknown, is the default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum IpPbxServices
    {
        ConfigDataStore,
        VelvodexControlCenter,
        ManagementApi,
        GlobalPhonebook,
        EmailService,
        Unknown,
    }
}
