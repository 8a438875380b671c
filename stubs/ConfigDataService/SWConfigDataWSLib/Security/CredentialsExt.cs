// Stand-in for the CDS web service library's credential helpers.
using IpPbx.Configuration.Model.Entities;
using SWConfigDataLib.Factories;

namespace SWConfigDataWSLib.Security
{
    public static class CredentialsExt
    {
        /// <summary>
        /// Stores the password encrypted in the credentials; keepExisting leaves a set one as it is.
        /// </summary>
        public static void SetPassword(Credentials credentials, EncryptionCertificateProvider provider, string password, bool keepExisting)
        {
            if (keepExisting && credentials.EncryptedPassword != null)
            {
                return;
            }
            credentials.EncryptedPassword = password == null ? null : provider.Encrypt(password);
        }
    }
}
