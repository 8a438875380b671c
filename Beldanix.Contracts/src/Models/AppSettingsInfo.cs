/*
 * Plain settings holder for OEM name, product name and culture.
 */
namespace Beldanix.Contracts.Models
{
    public class AppSettingsInfo
    {
        public string OemName { get; set; }
        public string ProductName { get; set; }
        public string Culture { get; set; }
    }
}
