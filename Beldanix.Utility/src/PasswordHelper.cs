using System;
using System.Security;

namespace Beldanix.Utility
{
    /// <summary>
    /// Turns a password given on the command line into a SecureString.
    /// </summary>
    public static class PasswordHelper
    {
        private const string ReadFromStandardInput = "-";

        /// <summary>
        /// "-" reads the password from the first line of standard input; null or empty gives an
        /// empty SecureString.
        /// </summary>
        public static SecureString GetSecurePassword(string password)
        {
            if (password == ReadFromStandardInput)
            {
                password = Console.In.ReadLine();
            }

            var securePassword = new SecureString();
            foreach (var character in password ?? string.Empty)
            {
                securePassword.AppendChar(character);
            }

            securePassword.MakeReadOnly();
            return securePassword;
        }
    }
}
