/*
 * Task definition: name, whether it runs elevated, author and description.
 */
namespace Beldanix.Contracts.Models
{
    public class TaskSchedulerInfo
    {
        public string TaskName { get; set; }
        public bool RunElevated { get; set; }
        public string TaskAuthor { get; set; }
        public string TaskDescription { get; set; }
    }
}
