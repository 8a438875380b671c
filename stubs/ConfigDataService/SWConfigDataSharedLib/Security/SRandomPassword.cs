// Stand-in for the CDS shared library's random password generator.
using System.Security.Cryptography;
using System.Text;

namespace SWConfigDataSharedLib.Security
{
    public static class SRandomPassword
    {
        private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";
        private const string Digits = "0123456789";

        /// <summary>
        /// A random password of letters and digits.
        /// </summary>
        public static string Generate(int length)
        {
            return Random(Letters + Digits, length);
        }

        public static string RandomNumericString(int length)
        {
            return Random(Digits, length);
        }

        private static string Random(string characters, int length)
        {
            var bytes = new byte[length];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(bytes);
            }
            var builder = new StringBuilder(length);
            foreach (var b in bytes)
            {
                builder.Append(characters[b % characters.Length]);
            }
            return builder.ToString();
        }
    }
}
