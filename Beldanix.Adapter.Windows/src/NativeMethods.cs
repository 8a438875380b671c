/*
 * Declares the P/Invoke signatures and constants that WindowsApi and the task scheduler use; the
 * structs mirror the native layouts field for field.
 */
using System;
using System.Runtime.InteropServices;

namespace Beldanix.Adapter.Windows
{
    /// <summary>
    /// Win32 declarations for what .NET does not offer: the certificate stores of a service account
    /// (opened through Crypt32) and the user rights of the local security authority.
    /// </summary>
    internal static class NativeMethods
    {
        public const int CertStoreProvSystem = 10;
        /// <summary>
        /// The system store location 5 shifted into the upper word gives 0x50000, the services
        /// location.
        /// </summary>
        public const uint CertSystemStoreServices = 5 << 16;
        public const int PolicyCreateAccount = 0x00000010;
        public const int PolicyLookupNames = 0x00000800;

        [StructLayout(LayoutKind.Sequential)]
        public struct LsaObjectAttributes
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LsaUnicodeString
        {
            /// <summary>
            /// Length and MaximumLength count bytes; with CharSet.Unicode, Buffer is marshaled as a
            /// pointer to a UTF-16 string.
            /// </summary>
            public ushort Length;
            public ushort MaximumLength;
            public string Buffer;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern uint LsaOpenPolicy(LsaUnicodeString[] systemName, ref LsaObjectAttributes objectAttributes, int desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LsaUnicodeString[] userRights, uint countOfRights);

        [DllImport("advapi32.dll")]
        public static extern int LsaNtStatusToWinError(uint status);
    }
}
