// Stand-in for the CDS shared library's crypt32.dll declarations (Windows only: on other systems
// the calls fail with DllNotFoundException).
using System;
using System.Runtime.InteropServices;

namespace SWConfigDataSharedLib.Win32
{
    public static class Crypt32
    {
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CertOpenStore(int storeProvider, int encodingType, IntPtr hcryptProv, uint flags, string pvPara);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertControlStore(IntPtr hCertStore, uint flags, uint ctrlType, IntPtr pvCtrlPara);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertCloseStore(IntPtr hCertStore, uint flags);
    }
}
