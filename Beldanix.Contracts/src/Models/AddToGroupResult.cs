/*
 * Names the group and whether the user was newly added.
 */
namespace Beldanix.Contracts.Models
{
    public class AddToGroupResult
    {
        public string GroupName { get; set; }
        public WindowsGroupEvent WindowsGroupEvent { get; set; }
    }
}
