/*
 * Account details: path, username, Windows identity and a password held as a plain string.
 */
namespace Beldanix.Contracts.Models
{
    public class UserInfo
    {
        public string Path { get; set; }
        public string Username { get; set; }
        public string WindowsIdentity { get; set; }
        public string Password { get; set; }
    }
}
