/*
 * Pairs a subject alternative name string with a subject alternative IPAddress.
 */
using System.Net;

namespace Beldanix.Contracts.Models
{
    public class CertificateSubjectAlternativeNames
    {
        public string SubjectAlternativeName { get; set; }
        public IPAddress SubjectAlternativeIpAddress { get; set; }
    }
}
