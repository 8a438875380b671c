/*
 * Points every installed OEM service except HwDSrv, IpPbxCDS and IpPbxSrv at the IP PBX server. It
 * writes the IpPbxServerName parameter as the string value "IpPbxServer" in each service's OEM
 * options registry key, after ValidateParameter has required that parameter on top of the base
 * checks.
 */
using System.Diagnostics;
using System.Linq;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using Microsoft.Win32;

namespace ConfigurationTasks
{
    /// <summary>
    /// Configure all OEM dependent services with the provided IpPbxServerName
    /// </summary>
    [ConfigurationTask]
    public class DependentSvcConfigTask : IpPbxBaseConfigurationTask
    {
        public override bool ValidateParameter()
        {
            var success = true;
            LogMessage(TraceEventType.Information, "start...");
            success &= base.ValidateParameter();
            success &= IsParameterPresent("IpPbxServerName");

            LogMessage(TraceEventType.Information, "done, result={0}", success);
            return success;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");
            var provIpPbxServerName = (string)Parameters["IpPbxServerName"];

            // Only these two exact spellings mean the local server and are stored as an empty
            // string; any other value is written unchanged.
            if (provIpPbxServerName == "." || provIpPbxServerName == "127.0.0.1")
            {
                LogMessage(TraceEventType.Information, "Local IpPbxSrv, configure dependent services with empty string");
                provIpPbxServerName = string.Empty;
            }

            var skippedServicesWhenSettingIpPbxServerName = new[] { "HwDSrv", "IpPbxCDS", "IpPbxSrv" };

            // Names on both sides are upper-cased with the invariant culture, so the exclusion
            // ignores case. Except also drops duplicates, so each key is written once; e.g.
            // installed "IpPbxSrv" and "ConferenceMgr" leave only "CONFERENCEMGR".
            var relevantServices =
                from service in (new IpPbxServices().GetInstalledServices(false)).Select(s => s.ToUpperInvariant())
                // exclude skipped services
                .Except(skippedServicesWhenSettingIpPbxServerName.Select(skippedService => skippedService.ToUpperInvariant()))
                select service;

            foreach (string serviceName in relevantServices)
            {
                LogMessage(TraceEventType.Information, "Set IpPbxServername of service '{0}' to '{1}'", serviceName, provIpPbxServerName);

                var registryKeyForCurrentService = UtilityMethods.OpenOemServiceOptionsKey(serviceName, true);
                registryKeyForCurrentService.SetValue("IpPbxServer", provIpPbxServerName, RegistryValueKind.String);
                registryKeyForCurrentService.Close();
            }
            LogMessage(TraceEventType.Information, "finished");
        }
    }
}
