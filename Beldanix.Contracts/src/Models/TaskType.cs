/*
 * The two task kinds; IpPbxVelvodexOnDns is the default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum TaskType
    {
        IpPbxVelvodexOnDns,
        IpPbxLetsEncrypt,
    }
}
