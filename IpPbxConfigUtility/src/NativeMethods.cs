/*
 * Wraps Win32 calls that configure Windows services, switch one privilege of the process token and
 * locate a Windows Installer component. The private extern declarations are reached through
 * managed wrappers. Where a wrapper needs native memory, it gets it from AllocHGlobal, copies
 * structures into or out of it, and frees it in a finally block. QueryServiceConfig,
 * SetDefaultRecoveryOptions and AdjustTakeOwnershipPrivilege turn a failed required call into a
 * Win32Exception with the last Win32 error. MsiLocateComponent hands the install state back
 * unchecked.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
namespace IpPbxConfigUtility {
    /// <summary>
    /// Start types of a Windows service, with the Win32 values of QUERY_SERVICE_CONFIG.dwStartType.
    /// </summary>
    public enum ServiceStartType {
        ServiceBootStart = 0,
        ServiceSystemStart = 1,
        ServiceAutoStart = 2,
        ServiceDemandStart = 3,
        ServiceDisabled = 4
    }

    /// <summary>
    /// Its implicit values are 0, 1 and 2, whereas NativeMethods.ServiceSidType gives Restricted
    /// the Win32 value 3, so converting between the two by number maps Restricted to no named
    /// member.
    /// </summary>
    public enum ServiceSidType {
        None,
        Unrestricted,
        Restricted
    }

    /// <summary>
    /// Result of <see cref="NativeMethods.MsiLocateComponent"/>: the install state and the key path of the component.
    /// </summary>
    public class MsiLocateComponentResult {
        public NativeMethods.InstallState State { get; set; }

        public string Location { get; set; }
    }

    /// <summary>
    /// Win32 declarations of the service control manager, LSA, token privileges and Windows Installer.
    /// </summary>
    public static class NativeMethods {
        const uint ServiceConfigFailureActions = 2u;
        const int ScActionRestart = 1;
        const uint SePrivilegeEnabled = 2u;
        const uint TokenAdjustPrivileges = 0x20u;
        const uint TokenQuery = 0x8u;

        /// <summary>
        /// Win32 SERVICE_SID_TYPE values; the uint base keeps ServiceSidInfo at the four-byte size
        /// of SERVICE_SID_INFO.
        /// </summary>
        public enum ServiceSidType : uint {
            None = 0,
            Unrestricted = 1,
            Restricted = 3
        }

        /// <summary>
        /// Win32 INSTALLSTATE values as MsiLocateComponent returns them: Local (3) and Source (4)
        /// mean the returned path is usable, MoreData (-3) that the buffer was too small.
        /// </summary>
        public enum InstallState {
            NotUsed = -7,
            BadConfig = -6,
            Incomplete = -5,
            SourceAbsent = -4,
            MoreData = -3,
            InvalidArg = -2,
            Unknown = -1,
            Broken = 0,
            Advertised = 1,
            Absent = 2,
            Local = 3,
            Source = 4,
            Default = 5
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ServiceSidInfo {
            public ServiceSidType serviceSidType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_DELAYED_AUTO_START_INFO {
            public bool fDelayedAutostart;
        }

        /// <summary>
        /// A class rather than a struct so Marshal.PtrToStructure can fill an existing instance;
        /// its string fields are pointers into the same native buffer and are copied into managed
        /// strings by that call, which is why the buffer can be freed right after.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class QUERY_SERVICE_CONFIG {
            public uint dwServiceType;
            public uint dwStartType;
            public uint dwErrorControl;
            public string lpBinaryPathName;
            public string lpLoadOrderGroup;
            public uint dwTagId;
            public string lpDependencies;
            public string lpServiceStartName;
            public string lpDisplayName;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct SC_ACTION {
            public int Type;
            public uint Delay;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SERVICE_FAILURE_ACTIONS {
            public uint dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public uint cActions;
            public IntPtr lpsaActions;
        }

        /// <summary>
        /// One LUID_AND_ATTRIBUTES entry inlined, with the LUID as a long. Pack = 4 puts Luid at
        /// offset 4 and Attributes at 12, 16 bytes in all, as the native layout has them; default
        /// packing would move the long to offset 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct TOKEN_PRIVILEGES {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig(SafeHandle hService, uint dwServiceType, uint dwStartType, uint dwErrorControl,
            string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName,
            string lpPassword, string lpDisplayName);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig2(SafeHandle hService, uint dwInfoLevel, IntPtr lpInfo);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool QueryServiceConfig(SafeHandle hService, IntPtr lpServiceConfig, uint cbBufSize, out uint pcbBytesNeeded);

        [DllImport("advapi32.dll")]
        public static extern uint LsaClose(IntPtr objectHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, uint bufferLength,
            IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern InstallState MsiLocateComponent(string szComponent, StringBuilder lpPathBuf, ref uint pcchBuf);

        public static QUERY_SERVICE_CONFIG QueryServiceConfig(ServiceController sc) {
            // The first call, with no buffer and size 0, only reports in bytesNeeded how many
            // bytes the configuration takes, its strings included; its false result is expected
            // and ignored.
            QueryServiceConfig(sc.ServiceHandle, IntPtr.Zero, 0, out var bytesNeeded);
            var buffer = Marshal.AllocHGlobal((int)bytesNeeded);
            try {
                if (!QueryServiceConfig(sc.ServiceHandle, buffer, bytesNeeded, out bytesNeeded)) {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "QueryServiceConfig failed");
                }
                var config = new QUERY_SERVICE_CONFIG();
                Marshal.PtrToStructure(buffer, config);
                return config;
            } finally {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Restarts the service after its first, second and later failures, one minute after each, and
        /// resets the failure count after a day.
        /// </summary>
        public static void SetDefaultRecoveryOptions(SafeHandle serviceHandle) {
            var actions = new SC_ACTION[3];
            for (var i = 0; i < actions.Length; i++) {
                actions[i] = new SC_ACTION { Type = ScActionRestart, Delay = 60000 };
            }
            // SC_ACTION is an int and a uint, so SizeOf gives 8 and the three actions take 24
            // bytes, written at offsets 0, 8 and 16.
            var actionSize = Marshal.SizeOf(typeof(SC_ACTION));
            var actionsPtr = Marshal.AllocHGlobal(actionSize * actions.Length);
            // Starts at zero so the finally block frees it only once it has been allocated.
            var infoPtr = IntPtr.Zero;
            try {
                for (var i = 0; i < actions.Length; i++) {
                    Marshal.StructureToPtr(actions[i], actionsPtr + i * actionSize, false);
                }
                var failureActions = new SERVICE_FAILURE_ACTIONS { dwResetPeriod = 86400, cActions = (uint)actions.Length, lpsaActions = actionsPtr };
                infoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(failureActions));
                // With both strings null, StructureToPtr writes null pointers and allocates
                // nothing else, so freeing infoPtr alone releases everything; a non-null string
                // would get its own allocation, which only Marshal.DestroyStructure frees.
                Marshal.StructureToPtr(failureActions, infoPtr, false);
                if (!ChangeServiceConfig2(serviceHandle, ServiceConfigFailureActions, infoPtr)) {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "ChangeServiceConfig2 failed");
                }
            } finally {
                // actionsPtr is freed on every path because it was allocated before the try.
                Marshal.FreeHGlobal(actionsPtr);
                if (infoPtr != IntPtr.Zero) {
                    Marshal.FreeHGlobal(infoPtr);
                }
            }
        }

        /// <summary>
        /// Enables or disables SeTakeOwnershipPrivilege in the token of this process.
        /// </summary>
        public static void AdjustTakeOwnershipPrivilege(bool enable) {
            // GetCurrentProcess gives a pseudo-handle that needs no closing;
            // TOKEN_ADJUST_PRIVILEGES is the right AdjustTokenPrivileges requires.
            if (!OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out var token)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try {
                // Attributes 0 disables the privilege; Luid is filled by the lookup below through
                // its out argument.
                var privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = enable ? SePrivilegeEnabled : 0u };
                // If the lookup fails, the adjustment is skipped by short-circuit; either failure
                // throws with the last error. A buffer length of 0 and null pointers mean the
                // previous state is not returned.
                if (!LookupPrivilegeValue(null, "SeTakeOwnershipPrivilege", out privileges.Luid) ||
                    !AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero)) {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            } finally {
                CloseHandle(token);
            }
        }

        public static MsiLocateComponentResult MsiLocateComponent(string componentId) {
            // length goes in as the capacity of path in characters and is changed by the call;
            // State is returned as is, so a key path that does not fit shows up as MoreData.
            uint length = 1024;
            var path = new StringBuilder((int)length);
            var state = MsiLocateComponent(componentId, path, ref length);
            return new MsiLocateComponentResult { State = state, Location = path.ToString() };
        }
    }
}
