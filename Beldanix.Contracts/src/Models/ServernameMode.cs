/*
 * Servername modes; Automatic, first, is the default, and Unknown is not.
 */
namespace Beldanix.Contracts.Models
{
    public enum ServernameMode
    {
        Automatic,
        Manual,
        Unknown,
        PublicIpAddress
    }
}
