/*
 * Whether adding a user changed group membership or found it already there.
 */
namespace Beldanix.Contracts.Models
{
    public enum WindowsGroupEvent
    {
        Added,
        AlreadyInGroup
    }
}
