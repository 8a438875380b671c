// Stand-in for the CDS shared library's random password generator.
using System.Security.Cryptography;

namespace SWConfigDataSharedLib.Security
{
    public static class SRandomPassword
    {
        private const string Lower = "abcdefghijkmnopqrstuvwxyz";
        private const string Upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Digits = "23456789";
        private const string Special = "!#$%&*+-=?@_";

        /// <summary>
        /// A random password of the given length with a lower-case letter, an upper-case letter, a
        /// digit and a special character from length 4 on, as Windows password rules ask.
        /// </summary>
        public static string Generate(int length)
        {
            var groups = new[] { Lower, Upper, Digits, Special };
            var all = Lower + Upper + Digits + Special;
            var password = new char[length];
            using (var random = RandomNumberGenerator.Create())
            {
                for (var i = 0; i < length; i++)
                {
                    var chars = i < groups.Length ? groups[i] : all;
                    password[i] = chars[Next(random, chars.Length)];
                }

                // Shuffled so the character groups are not always at the start.
                for (var i = length - 1; i > 0; i--)
                {
                    var j = Next(random, i + 1);
                    (password[i], password[j]) = (password[j], password[i]);
                }
            }

            return new string(password);
        }

        public static string RandomNumericString(int length)
        {
            var password = new char[length];
            using (var random = RandomNumberGenerator.Create())
            {
                for (var i = 0; i < length; i++)
                {
                    password[i] = "0123456789"[Next(random, 10)];
                }
            }

            return new string(password);
        }

        private static int Next(RandomNumberGenerator random, int exclusiveMaximum)
        {
            var bytes = new byte[4];
            random.GetBytes(bytes);
            return (int)(System.BitConverter.ToUInt32(bytes, 0) % (uint)exclusiveMaximum);
        }
    }
}
