// Stand-in for the CDS shared library's certificate extension methods.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;

namespace SWConfigDataSharedLib.Extensions
{
    public static class X509Certificate2Extensions
    {
        /// <summary>
        /// The DNS names and IP addresses of the certificate's subject alternative names.
        /// </summary>
        public static List<string> ParseSubjectAlternativeName(this X509Certificate2 certificate)
        {
            var names = new List<string>();
            var parsed = DotNetUtilities.FromX509Certificate(certificate).GetSubjectAlternativeNames();
            if (parsed == null)
            {
                return names;
            }
            foreach (var entry in parsed)
            {
                var tag = (int)entry[0];
                if (tag == GeneralName.DnsName || tag == GeneralName.IPAddress)
                {
                    names.Add(entry[1].ToString());
                }
            }
            return names;
        }

        public static bool IsSelfSigned(this X509Certificate2 certificate)
        {
            return certificate.SubjectName.RawData.Length == certificate.IssuerName.RawData.Length
                && certificate.Subject == certificate.Issuer;
        }
    }
}
