/*
 * Outcomes of configuration validation; Ok, first, is the enum's default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum BeldanixValidationResult
    {
        Ok,
        ConfigurationNotCompleted,
        FqdnChanged,
        CertificateNotInstalled,
        RunConfigWizard,
        NotInitialized,
    }
}
