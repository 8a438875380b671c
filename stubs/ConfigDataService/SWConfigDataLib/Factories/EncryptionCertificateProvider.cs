// Stand-in for the CDS data library's provider of the encryption of stored secrets (the CDS
// encrypts them with its certificate; the stand-in with SCrypt).
using SWConfigDataSharedLib.Security;

namespace SWConfigDataLib.Factories
{
    public class EncryptionCertificateProvider
    {
        private readonly SCrypt crypt = new SCrypt("ConfigDataService.StandIn.EncryptionCertificate");

        public static EncryptionCertificateProvider GetDefault()
        {
            return new EncryptionCertificateProvider();
        }

        public byte[] Encrypt(string text)
        {
            return this.crypt.EncryptDES(text);
        }

        public string Decrypt(byte[] data)
        {
            return data == null ? null : this.crypt.DecryptDES(data);
        }
    }
}
