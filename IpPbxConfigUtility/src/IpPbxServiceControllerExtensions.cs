/*
 * Extension methods on ServiceController that read and change Windows service settings through the
 * service control manager, and that start or stop a service and block until it reaches the target
 * state. Reads go through NativeMethods.QueryServiceConfig, and changes pass the controller's
 * ServiceHandle to ChangeServiceConfig or ChangeServiceConfig2. Most setters throw Win32Exception
 * with the last Win32 error when the call fails. StartAndWait and StopAndWait refresh the cached
 * status in a 250 ms polling loop and print progress only while the static GenerateConsoleOutput
 * flag is set.
 */
using System.Security.Principal;
using System.ServiceProcess;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System;
using System.Linq;
using System.Reflection;
using IpPbxConfigurationEngine;
using System.Diagnostics;
using System.Threading;
namespace IpPbxConfigUtility {
    public static class IpPbxServiceControllerExtensions {
        /// <summary>
        /// uint.MaxValue is the Win32 no-change marker; every ChangeServiceConfig call here passes
        /// it, with null strings, for each field it leaves alone, so only the intended setting
        /// changes.
        /// </summary>
        const uint ServiceNoChange = uint.MaxValue;
        const uint ServiceDisabled = 4u;
        /// <summary>
        /// Info levels for ChangeServiceConfig2 that tell it which structure infoPtr points to:
        /// delayed auto-start in ChangeDelayedAutoStart, SID type in SetSidType.
        /// </summary>
        const uint ServiceConfigDelayedAutoStartInfo = 3u;
        const uint ServiceConfigSidInfo = 5u;

        /// <summary>
        /// A process-wide switch shared by all callers; when set, the start and stop loops print
        /// the display name, one dot per poll and a closing newline.
        /// </summary>
        public static bool GenerateConsoleOutput { get; set; }

        /// <summary>
        /// ServiceName throws InvalidOperationException when the service does not exist; that is
        /// mapped to false. Mono has no service control manager (NotImplementedException), so no
        /// service is installed there.
        /// </summary>
        public static bool IsInstalled(this ServiceController sc) {
            // The exception carries the current method's signature, read from the stack trace, in
            // place of a parameter name; the same pattern recurs below.
            if (sc == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            try {
                return !string.IsNullOrEmpty(sc.ServiceName);
            } catch (InvalidOperationException) {
            } catch (NotImplementedException) {
            }

            return false;
        }

        /// <summary>
        /// Only the disabled start type gives false; every other start type counts as enabled.
        /// </summary>
        public static bool IsEnabled(this ServiceController sc) {
            var config = NativeMethods.QueryServiceConfig(sc);
            return config.dwStartType != ServiceDisabled;
        }

        public static void StartAndWait(this ServiceController sc) {
            StartAndWait(sc, null);
        }

        public static void StartAndWait(this ServiceController sc, params string[] arguments) {
            if (sc == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            // Refreshing first means an already running service returns at once, without being
            // started again and without printing anything.
            sc.Refresh();
            if (sc.Status == ServiceControllerStatus.Running) {
                return;
            }

            if (GenerateConsoleOutput) {
                Console.Write(@"Starting {0}", sc.DisplayName);
            }

            // A disabled service is left stopped and the method returns normally, so callers see
            // no error.
            if (!IsEnabled(sc)) {
                if (GenerateConsoleOutput) {
                    Console.WriteLine(@" - Service is disabled");
                }

                return;
            }

            // 480 polls of 250 ms give about two minutes of plain polling; after that each poll
            // also calls WaitForStatus for 250 ms, which throws
            // System.ServiceProcess.TimeoutException if the service is still not running.
            TimeSpan timeout = new TimeSpan(0, 0, 0, 0, 250);
            int i = 4 * 2 * 60;

            if (arguments != null) {
                sc.Start(arguments);
            } else {
                sc.Start();
            }

            // Only a service first seen in StartPending and then in Stopped fails fast; one that
            // stays Stopped without ever reporting StartPending keeps polling until the timeout
            // path ends the wait.
            bool startPending = false;
            while (sc.Status != ServiceControllerStatus.Running) {
                if (sc.Status == ServiceControllerStatus.StartPending) {
                    startPending = true;
                } else if (startPending && sc.Status == ServiceControllerStatus.Stopped) {
                    throw new InvalidOperationException(string.Format("Start of service {0} failed. Service stopped unexpected.", sc.DisplayName));
                }

                Thread.Sleep(timeout);
                i -= 1;
                if (i < 0) {
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }

                if (GenerateConsoleOutput) {
                    Console.Write(@".");
                }

                // ServiceController caches Status, so without this Refresh the loop condition
                // would never see a change.
                sc.Refresh();
            }

            if (GenerateConsoleOutput) {
                Console.WriteLine();
            }
        }

        public static void StopAndWait(this ServiceController sc) {
            if (sc == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            sc.Refresh();
            if (sc.Status == ServiceControllerStatus.Stopped) {
                return;
            }

            if (GenerateConsoleOutput) {
                Console.Write(@"Stopping {0}", sc.DisplayName);
            }

            // A disabled service that is still running is stopped as well; only the note differs.
            if (!IsEnabled(sc)) {
                if (GenerateConsoleOutput) {
                    Console.WriteLine(@" - Service is disabled");
                }
            }

            TimeSpan timeout = new TimeSpan(0, 0, 0, 0, 250);
            int i = 4 * 2 * 60;

            sc.Stop();
            // This loop checks no intermediate state; it ends only on Stopped or when
            // WaitForStatus throws after the same two-minute budget.
            while (sc.Status != ServiceControllerStatus.Stopped) {
                Thread.Sleep(timeout);
                i -= 1;
                if (i < 0) {
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }

                if (GenerateConsoleOutput) {
                    Console.Write(@".");
                }

                sc.Refresh();
            }

            if (GenerateConsoleOutput) {
                Console.WriteLine();
            }
        }

        /// <summary>
        /// ".\pbxuser" becomes "pbxuser" and "LocalSystem" becomes "SYSTEM". The round trip through
        /// SecurityIdentifier then returns the qualified account name, and Translate throws
        /// IdentityNotMappedException for a name it cannot resolve.
        /// </summary>
        public static NTAccount GetAccount(this ServiceController sc) {
            var config = NativeMethods.QueryServiceConfig(sc);
            var serviceAccount = config.lpServiceStartName.Replace(@".\", string.Empty);
            if (string.Compare(serviceAccount, @"LocalSystem", StringComparison.OrdinalIgnoreCase) == 0) {
                serviceAccount = @"SYSTEM";
            }
            return (NTAccount)new NTAccount(serviceAccount).Translate(typeof(SecurityIdentifier)).Translate(typeof(NTAccount));
        }

        /// <summary>
        /// Every double quote is removed, not only those around the executable, so
        /// "\"C:\Svc\a.exe\" -x" comes back as C:\Svc\a.exe -x with its arguments still attached.
        /// </summary>
        public static string GetPath(this ServiceController sc) {
            var config = NativeMethods.QueryServiceConfig(sc);
            return config.lpBinaryPathName.Replace(@"""", string.Empty);
        }

        public static void SetSidType(this ServiceController service, ServiceSidType sidType) {
            if (service == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            var sidInfo = new NativeMethods.ServiceSidInfo();
            // The public enum is mapped case by case rather than cast, so any other value is
            // rejected before unmanaged memory is allocated.
            switch (sidType) {
                case ServiceSidType.None:
                    sidInfo.serviceSidType = NativeMethods.ServiceSidType.None;
                    break;
                case ServiceSidType.Unrestricted:
                    sidInfo.serviceSidType = NativeMethods.ServiceSidType.Unrestricted;
                    break;
                case ServiceSidType.Restricted:
                    sidInfo.serviceSidType = NativeMethods.ServiceSidType.Restricted;
                    break;
                default:
                    throw new ArgumentException(@"Invalid SID type", "sidType");
            }

            var infoPtr = IntPtr.Zero;
            // The finally block frees the unmanaged copy whether the call succeeds or throws; if
            // allocation itself failed, infoPtr is still IntPtr.Zero and FreeHGlobal does nothing.
            try {
                infoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(sidInfo));
                Marshal.StructureToPtr(sidInfo, infoPtr, true);
                if (!NativeMethods.ChangeServiceConfig2(service.ServiceHandle, ServiceConfigSidInfo, infoPtr)) {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "ChangeServiceConfig2 failed");
                }
            } finally {
                Marshal.FreeHGlobal(infoPtr);
            }
        }

        public static void SetAccount(this ServiceController service, string accountName, string password) {
            if (service == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            // Account name and password sit in the ninth and tenth positions; the nulls and
            // IntPtr.Zero leave path, group, tag, dependencies and display name unchanged.
            if (!NativeMethods.ChangeServiceConfig(service.ServiceHandle, ServiceNoChange, ServiceNoChange, ServiceNoChange, null, null, IntPtr.Zero, null, accountName, password, null)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static void SetStartType(this ServiceController sc, ServiceStartType startType) {
            if (sc == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            // The enum's numeric value goes in unchanged as the Win32 start type; every other
            // field is passed as no change.
            if (!NativeMethods.ChangeServiceConfig(sc.ServiceHandle, ServiceNoChange, (uint)startType, ServiceNoChange, null, null, IntPtr.Zero, null, null, null, null)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Unlike the other setters, this one returns false on failure instead of throwing, so
        /// callers must check the result.
        /// </summary>
        public static bool ChangeDelayedAutoStart(this ServiceController sc, bool delayed) {
            if (sc == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            NativeMethods.SERVICE_DELAYED_AUTO_START_INFO info = new NativeMethods.SERVICE_DELAYED_AUTO_START_INFO();
            info.fDelayedAutostart = delayed;
            IntPtr infoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.SERVICE_DELAYED_AUTO_START_INFO)));
            Marshal.StructureToPtr(info, infoPtr, true);
            var changed = NativeMethods.ChangeServiceConfig2(sc.ServiceHandle, ServiceConfigDelayedAutoStartInfo, infoPtr);
            Marshal.FreeHGlobal(infoPtr);
            return changed;
        }

        public static ServiceStartType GetStartType(this ServiceController sc) {
            return (ServiceStartType)NativeMethods.QueryServiceConfig(sc).dwStartType;
        }

        public static void SetDependencies(this ServiceController sc, string[] dependentServices) {
            if (sc == null || dependentServices == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            string dependenciesStr;
            // For ["A","B"] the builder yields "A\0B\0\0", a double-null-terminated list. An empty
            // array sends an empty string, which clears the existing dependencies, whereas null
            // would leave them.
            if (dependentServices.Length != 0) {
                StringBuilder dependenciesBuilder = new StringBuilder();
                foreach (string dependency in dependentServices) {
                    dependenciesBuilder.AppendFormat("{0}\0", dependency);
                }

                dependenciesBuilder.Append("\0");
                dependenciesStr = dependenciesBuilder.ToString();
            } else {
                dependenciesStr = string.Empty;
            }

            if (!NativeMethods.ChangeServiceConfig(sc.ServiceHandle, ServiceNoChange, ServiceNoChange, ServiceNoChange, null, null, IntPtr.Zero, dependenciesStr, null, null, null)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static void SetDefaultRecoveryOptions(this ServiceController sc) {
            if (sc == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            NativeMethods.SetDefaultRecoveryOptions(sc.ServiceHandle);
        }

        public static void Disable(this ServiceController sc) {
            if (sc == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            // Only the start type changes; a service that is running keeps running until it is
            // stopped.
            if (!NativeMethods.ChangeServiceConfig(sc.ServiceHandle, ServiceNoChange, ServiceDisabled, ServiceNoChange, null, null, IntPtr.Zero, null, null, null, null)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
