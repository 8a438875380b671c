/*
 * Outcomes of an FQDN pre-check; Ok, first, is the default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum BeldanixFqdnValidationResult
    {
        Ok,
        NotInitialized,
        FqdnChanged,
    }
}
