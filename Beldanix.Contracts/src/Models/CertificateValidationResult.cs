/*
 * Outcomes of a certificate check; Valid, first, is the default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum CertificateValidationResult
    {
        Valid,
        Expired,
        PrivateKeyMissing,
        AlmostExpired,
    }
}
