/*
 * Accounts for a netsh binding, stored as ushort; NetworkAccount is the default.
 */
namespace Beldanix.Contracts.Models
{
    public enum NetshBindingAccount : ushort
    {
        NetworkAccount,
        LocalServiceAccount,
        LocalSystem
    }
}
