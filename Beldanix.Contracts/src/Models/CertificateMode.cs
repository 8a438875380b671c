/*
 * Modes for the TLS certificate; Automatic, first, is the default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum CertificateMode
    {
        Automatic,
        Manual,
        SelfSigned,
        Unknown,
        CERTobtain,
        VelvodexOnNoIncoming
    }
}
