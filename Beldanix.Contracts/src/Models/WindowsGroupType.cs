/*
 * Windows groups a user can be added to; AdminGroup is the default.
 */
namespace Beldanix.Contracts.Models
{
    public enum WindowsGroupType
    {
        AdminGroup,
        IpPbxServiceGroup,
        IisIUsrs,
        PerformanceLogUsers
    }
}
