// Stand-in for the CDS shared library's password policy of user log-ins: a minimum length and
// characters of three of the four kinds (lower case, upper case, digit, other), as Windows asks.
using System.Linq;

namespace SWConfigDataSharedLib.Security
{
    public static class PasswordPolicy
    {
        public const int MinimumLength = 8;

        public static bool HasMinimumLength(string password)
        {
            return password != null && password.Length >= MinimumLength;
        }

        public static bool IsValid(string password)
        {
            var kinds = new[] { password.Any(char.IsLower), password.Any(char.IsUpper), password.Any(char.IsDigit), password.Any(c => !char.IsLetterOrDigit(c)) };
            return kinds.Count(x => x) >= 3;
        }
    }
}
