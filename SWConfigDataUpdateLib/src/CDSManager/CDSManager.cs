using System;
using System.ServiceProcess;
using SWConfigDataSharedLib.Tracing;

namespace SWConfigDataUpdateLib.CDSManager
{
    /// <summary>
    /// Controls the configuration data service (the Windows service IpPbxCDS).
    /// </summary>
    public class CDSManager
    {
        public const string ServiceName = "IpPbxCDS";

        static STraceInfo ClassTrace = new STraceInfo(TraceModules.CDS, typeof(CDSManager));

        /// <summary>
        /// Stops the service and waits up to two minutes for it. A service that is not installed or
        /// cannot be controlled here is traced and left as it is.
        /// </summary>
        public void StopService()
        {
            try
            {
                using (var service = new ServiceController(ServiceName))
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        return;
                    }
                    ClassTrace.TraceInfo("StopService", "Stopping {0}", ServiceName);
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
                }
            }
            catch (Exception e)
            {
                ClassTrace.TraceWarning("StopService", "{0} not stopped: {1}", ServiceName, e.Message);
            }
        }
    }
}
