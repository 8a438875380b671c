// Stand-in for the CDS shared service library's password hashing.
using System.Security.Cryptography;
using System.Text;

namespace IpPbxCDSSharedServiceLib.Security
{
    public static class PasswordHasher
    {
        /// <summary>
        /// The SIP digest hash MD5(user:realm:password) in lower-case hex.
        /// </summary>
        public static string Md5HashPassword(string userName, string realm, string password)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(userName + ":" + realm + ":" + password));
                var builder = new StringBuilder();
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
