/*
 * Writes the messaging system choice into the global configuration. If the UseNewIMService
 * parameter equals "true", ignoring case, it selects IM_OK_v2; any other value selects IM_Old.
 * DoWork gets a LibManager from GetLibManager, which chooses the credentials by installation type
 * and returns null after logging a connection error. A null manager or a missing global config
 * entry ends the task with an error log.
 */
using System;
using System.Diagnostics;
using IpPbxConfigurationEngine;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataSharedLib.Exceptions;

namespace ConfigurationTasks
{
    [ConfigurationTask]
    public class IMConfigurationTask : IpPbxBaseConfigurationTask
    {
        /// <summary>
        /// ValidateParameter is intended to check if all necessary Parameters and
        /// access to required external systems is available.
        /// It is the first method called in the InstallSequence.
        /// </summary>
        /// <returns>true if all validations were successfully</returns>
        public override bool ValidateParameter()
        {
            LogMessage(TraceEventType.Information, "start...");
            var result = true;

            result &= IsParameterPresent("UseNewIMService");

            LogMessage(TraceEventType.Information, "done, result={0}", result);
            return result;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");
            var newIM = Parameters["UseNewIMService"].ToString();

            try
            {
                var libMananger = GetLibManager();
                // The ?. operator turns a failed connection (null manager) into a null entry,
                // which the check below handles.
                var globalConfig = libMananger?.GetGlobalConfigEntry();

                if (globalConfig == null)
                {
                    LogMessage(TraceEventType.Error, "IMConfigurationTask GlobalConfig not available");
                    return;
                }

                // Example: "TRUE" or "true" gives IM_OK_v2; "yes", "1" or "" give IM_Old.
                var useNewIM = String.Compare(newIM, "true", StringComparison.OrdinalIgnoreCase) == 0;

                globalConfig.MessagingSystem = useNewIM ? MessagingSystem.IM_OK_v2 : MessagingSystem.IM_Old;

                // The change is persisted only by this Update call.
                globalConfig.Update(true);

                LogMessage(TraceEventType.Information, $"Updated IM global config flag with {useNewIM}: {globalConfig.MessagingSystem}");
            }
            catch (SBaseException e)
            {
                LogException(TraceEventType.Error, e, "Failed to write IM option");

            }
        }

        /// <summary>
        /// Returns null instead of throwing when the connection raises SBaseException; other
        /// exceptions propagate to DoWork.
        /// </summary>
        private LibManager GetLibManager()
        {
            LibManager libManager = null;
            try
            {
                // A container installation without the IpPbxSrv feature connects with the
                // container admin credentials from the parameters; every other case passes empty
                // credentials.
                if (IsContainerInstallation && !UtilityMethods.IsFeatureInstalled(@"IpPbxSrv"))
                { 
                    // do we need to connect against remote ConfigDataStore?
                    libManager = UtilityMethods.GetDefaultLibManager(
                        (string)Parameters["IpPbxServerName"],
                        (string)Parameters["ContainerAdminUserName"],
                        (string)Parameters["ContainerAdminUserPassword"]);
                }
                else
                {
                    libManager = UtilityMethods.GetDefaultLibManager(
                        (string)Parameters["IpPbxServerName"],
                        "", "");
                }
            }
            catch (SBaseException sBaseEx)
            {
                LogException(TraceEventType.Error, sBaseEx, "Connection to ConfigDataStore failed");
            }

            return libManager;
        }
    }
}
