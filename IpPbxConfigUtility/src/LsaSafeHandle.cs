using System.Security.Principal;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using IpPbxConfigurationEngine;
namespace IpPbxConfigUtility {
    /// <summary>
    /// Derived types must hold unmanaged code permission, because the handle is released through a
    /// native call.
    /// </summary>
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    class LsaSafeHandle : SafeHandleZeroOrMinusOneIsInvalid {
        // Called by P/Invoke when returning SafeHandles
        LsaSafeHandle()
            : base(true) {
        }

        // Do not provide a finalizer - SafeHandle's critical finalizer will 
        // call ReleaseHandle for you.
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle() {
            // ReleaseHandle runs only for handles that are neither zero nor minus one, as the base
            // class rules out.
            return NativeMethods.LsaClose(handle) == 0; // LsaClose returns 0 on success.
        }
    }
}
