/*
 * Manages a fixed group of five root services and the services that depend on them, so the group
 * can be stopped and later started again. The constructor and the Stop, Start and Restart methods
 * rebuild a snapshot of the running services through GetRunning. Stop walks that snapshot in
 * reverse and can mark it as stopped, and only then will Restart start the same snapshot again.
 * The instance owns the ServiceController objects kept in runningServices and disposes them
 * whenever the snapshot is rebuilt.
 */
using System.Security.Principal;
using System.ServiceProcess;
using System.ComponentModel;
using System.Security.Permissions;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using IpPbxConfigurationEngine;
namespace IpPbxConfigUtility {
    public class IpPbxServices
    {
        public const string ServiceCDSName = "IpPbxCDS";
        public const string ServiceReportName = "IpPbxReport";               
        public const string ServiceHwdsrvName = "HwDSrv";        
        public const string ServiceIppbxsrvName = "IpPbxSrv";        
        public const string ServiceIppbxgateName = "IpPbxGate";        
        public const string ServiceFaxSrvName = "IpPbxFaxSrv";        
        public const string ServiceFaxPrtGateName = "IpPbxFaxPrtGate";
        public const string ServicePhoneMgrName = "PhoneMgr";
        public const string ServiceLinkMgrName = "LinkMgr";
        public const string ServiceQueueMgrName = "QueueManager";
        public const string ServiceConferenceMgrName = "ConferenceMgr";
        public const string ServiceIpPbx3PccName = "IpPbx3pcc";
        public const string ServiceIpPbxConnectSrvName = "IpPbxConnectSrv";
        public const string ServiceIpPbxUacstaName = "IpPbx.uaCSTA";
        public const string ServicePresenceSyncMsTeamsName = "VelvodexMsTeamsPresenceSync";
        public const string ServiceIpPbxPNSrvName = "IpPbxPNSrv";
        public const string ServiceIpPbxEmailSrvName = "IpPbx.EMailSrv";
        /// <summary>
        /// The services found running by GetRunning: roots first in serviceNames order, then their
        /// dependents, each name at most once.
        /// </summary>
        readonly ArrayList runningServices;
        /// <summary>
        /// Set only by Stop(true) and cleared by Start and Restart; it gates Restart and
        /// AreServicesRunning.
        /// </summary>
        bool servicesHadBeenStopped;
        /// <summary>
        /// Order matters: roots are snapshotted and started in this order, and Stop handles them in
        /// reverse after their dependents.
        /// </summary>
        readonly string[] serviceNames = new string[] {"IpPbxCDS", "IpPbxReport", "HwDSrv", "IpPbxSrv", "IpPbx.uaCSTA"};

        /// <summary>
        /// The snapshot is taken at once, so AreServicesRunning and ServicesToStop give results
        /// right after construction.
        /// </summary>
        public IpPbxServices()
        {
            runningServices = new ArrayList();
            GetRunning();
        }

        public bool ServicesHadBeenStopped
        {
            get { return servicesHadBeenStopped; }
        }

        public static void StartCDS()
        {
          // Blocks until the service runs; a disabled service is left stopped without an error.
          using (ServiceController sc = new ServiceController(IpPbxServices.ServiceCDSName))
          {
            sc.StartAndWait();
          }
        }

        public static void StopCDS()
        {
          using (ServiceController sc = new ServiceController(IpPbxServices.ServiceCDSName))
          {
            sc.StopAndWait();
          }
        }

        public static void StartReporting()
        {
          using (ServiceController sc = new ServiceController(IpPbxServices.ServiceReportName))
          {
            sc.StartAndWait();
          }
        }

        public static void StopReporting()
        {
          using (ServiceController sc = new ServiceController(IpPbxServices.ServiceReportName))
          {
            sc.StopAndWait();
          }
        }

        public static bool IsInstalled(string name)
        {
          using (ServiceController sc = new ServiceController(name))
          {
            return sc.IsInstalled();
          }
        }

        public ReadOnlyCollection<string> GetInstalledServices(bool includeDisabled)
        {
            List<string> services = new List<string>();
            List<string> dependentServices = new List<string>();

            // The first pass keeps installed roots, dropping disabled ones unless includeDisabled
            // is set. The second pass appends their dependents, skipping names already listed.
            foreach (string serviceName in serviceNames)
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    if (sc.IsInstalled())
                        if (includeDisabled || sc.GetStartType() != ServiceStartType.ServiceDisabled)
                            services.Add(sc.ServiceName);
                }
            }

            foreach (string serviceName in services)
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    // The start-type filter applies to roots only; dependents are taken as
                    // reported by DependentServices without checking their own start type.
                    if (sc.IsInstalled() || (!includeDisabled && sc.GetStartType() == ServiceStartType.ServiceDisabled))
                        dependentServices.AddRange((from ServiceController dependentService in sc.DependentServices where !services.Contains(dependentService.ServiceName) && !dependentServices.Contains(dependentService.ServiceName) select dependentService.ServiceName));
                }
            }

            services.AddRange(dependentServices);
            return services.AsReadOnly();
        }

        public bool AreServicesRunning()
        {
            // Reads the last snapshot without refreshing it, so services started or stopped
            // elsewhere since then are not reflected.
            return runningServices.Count > 0 && !servicesHadBeenStopped;
        }

        /// <summary>
        /// Gives display names in snapshot order, e.g. "A, B", or an empty string when nothing was
        /// running.
        /// </summary>
        public string ServicesToStop()
        {
            StringBuilder servicesList = new StringBuilder();

            foreach (ServiceController sc in runningServices)
            {
                if (servicesList.Length == 0)
                    servicesList.Append(sc.DisplayName);
                else
                    servicesList.Append(", " + sc.DisplayName);
            }

            return servicesList.ToString();
        }

        public void Stop(bool rememberStoppedServices)
        {
            //get running services
            GetRunning();

            //first stop dependentservices reversed
            runningServices.Reverse();
            foreach (ServiceController sc in runningServices)
                sc.StopAndWait();

            runningServices.Reverse();
            // Stop(false) clears a mark left by an earlier Stop(true), which turns Restart into a
            // no-op.
            servicesHadBeenStopped = rememberStoppedServices;
        }

        public void Start()
        {
            ArrayList serviceList = new ArrayList();

            foreach (string serviceName in serviceNames)
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc.IsInstalled())
                    serviceList.Add(sc);
                else
                    sc.Dispose();
            }

            // A dependent shared by two roots is added twice, which is harmless because
            // StartAndWait returns at once for a running service.
            foreach (string serviceName in serviceNames)
            {
                using ServiceController sc = new ServiceController(serviceName);
                if (sc.IsInstalled())
                    foreach (ServiceController dependentSc in sc.DependentServices)
                        serviceList.Add(dependentSc);
            }

            foreach (ServiceController sc in serviceList)
                sc.StartAndWait();

            foreach (ServiceController sc in serviceList)
                sc.Dispose();

            GetRunning();
            servicesHadBeenStopped = false;
        }

        public void Restart()
        {
            if (!servicesHadBeenStopped)
                return;

            // Starts the snapshot taken by Stop, roots first, even if some of those services were
            // uninstalled or disabled meanwhile.
            foreach (ServiceController sc in runningServices)
                sc.StartAndWait();

            GetRunning();
            servicesHadBeenStopped = false;
        }

        void AddToList(ServiceController sc)
        {
            // Duplicates are found by ServiceName, so a service reached through two roots, or
            // listed both as a root and as a dependent, is kept once.
            if (sc.Status == ServiceControllerStatus.Running)
                if (!runningServices.Cast<ServiceController>().Any(service => service.ServiceName == sc.ServiceName))
                    runningServices.Add(sc);
            // Any controller that was not kept is disposed here, so callers must not use it
            // afterwards.
            if (!runningServices.Contains(sc))
                sc.Dispose();
        }

        void GetRunning()
        {
            // Rebuilt from scratch each call; earlier entries are disposed and discarded.
            foreach (ServiceController sc in runningServices)
                sc.Dispose();
            runningServices.Clear();

            foreach (string serviceName in serviceNames)
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc.IsInstalled())
                    AddToList(sc);
                else
                    sc.Dispose();
            }

            // The second pass adds dependents after all roots, which gives Stop the order it
            // reverses.
            foreach (string serviceName in serviceNames)
            {
                using ServiceController sc = new ServiceController(serviceName);
                if (sc.IsInstalled())
                    foreach (ServiceController dependentService in sc.DependentServices)
                        AddToList(dependentService);
            }
        }
    }
}
