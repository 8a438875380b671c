/*
 * Installation states; Installed comes first, so an unset field reads as Installed.
 */
namespace Beldanix.Contracts.Models
{
    public enum InstallationState
    {
        Installed,
        NotInstalled,
        InstallationFailed,
        Started,
        InProcess,
    }
}
