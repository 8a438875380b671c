using System;
using System.IO;
using System.Linq;
using IpPbx.Configuration.Model.Info;
using IpPbxConfigUtility;
using Microsoft.Win32;
using SWConfigDataClientLib;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataSharedLib.Globalization;
using TaskScheduler;

namespace ConfigurationTasks
{
    /// <summary>
    /// Helpers of the configuration tasks: the CDS connection, the services' option keys in the
    /// registry, the installed features and the scheduled task definition.
    /// </summary>
    internal static class UtilityMethods
    {
        /// <summary>
        /// Windows Installer lists the features of each installed product under this key, one
        /// value per feature.
        /// </summary>
        private const string InstallerFeaturesKey = @"SOFTWARE\Classes\Installer\Features";

        /// <summary>
        /// Connects to the CDS on the server: with the Windows account of the process when no user
        /// name is given, else with the user's credentials. Throws SBaseException when that fails.
        /// </summary>
        public static LibManager GetDefaultLibManager(string serverName, string userName, string password)
        {
            var libManager = new LibManager { WSBaseUrl = serverName };
            if (string.IsNullOrEmpty(userName))
            {
                var result = libManager.ApplyCurrentWindowsAccount(string.Empty, true);
                if (result.ResultType != WindowsAuthenticationResultType.WindowsAuthenticationResultTypeSuccess)
                {
                    throw new SBaseException("Log-in to the configuration data service failed: " + result.ResultType);
                }
            }
            else
            {
                var result = libManager.ApplyCredentials(userName, password);
                if (result.ResultType != UserCredentialsAuthenticationResultType.UserCredentialsAuthenticationResultTypeSuccess)
                {
                    throw new SBaseException("Log-in to the configuration data service failed: " + result.ResultType);
                }
            }
            return libManager;
        }

        /// <summary>
        /// The options key of the service, HKLM\SOFTWARE\&lt;OEM&gt;\&lt;service&gt;\CurrentVersion\Options;
        /// null when the service has none.
        /// </summary>
        public static RegistryKey OpenOemServiceOptionsKey(string serviceName, bool writable)
        {
            var path = @"SOFTWARE\" + SResourceManager.Localize(SStringResources.CompanyName) + @"\" + serviceName + @"\CurrentVersion\Options";
            using (var localMachine = Utilities.OpenLocalMachineRegistry())
            {
                return localMachine.OpenSubKey(path, writable);
            }
        }

        public static RegistryKey OpenOEMServiceOptionsKey(string serviceName) => OpenOemServiceOptionsKey(serviceName, true);

        /// <summary>
        /// Whether a product installed with Windows Installer has the feature.
        /// </summary>
        public static bool IsFeatureInstalled(string featureName)
        {
            using (var localMachine = Utilities.OpenLocalMachineRegistry())
            using (var products = localMachine.OpenSubKey(InstallerFeaturesKey))
            {
                return products != null && products.GetSubKeyNames().Any(product =>
                {
                    using (var features = products.OpenSubKey(product))
                    {
                        return features != null && features.GetValueNames().Contains(featureName, StringComparer.OrdinalIgnoreCase);
                    }
                });
            }
        }

        /// <summary>
        /// A hosted setup is licensed for another server type than Express (the local CDS's item
        /// Server/Licensing/ServerType is not 0), as the database setup decides for its profiles.
        /// </summary>
        public static bool IsHostedSetup()
        {
            return GetDefaultLibManager(string.Empty, string.Empty, string.Empty).GetGlobalConfigItems().ReadGlobalConfigIntItem("Server", "Licensing", "ServerType", 0) != 0;
        }

        /// <summary>
        /// A task that runs PowerShell with the arguments daily from the start boundary, in the
        /// working directory (null: the folder of the configuration tasks, where their scripts
        /// lie), for at most the execution time limit (ISO 8601 duration).
        /// </summary>
        public static ITaskDefinition CreateTaskDefinition(ITaskService service, string description, string author, string arguments,
            string startBoundary, string workingDirectory, string executionTimeLimit)
        {
            var definition = service.NewTask(0);
            definition.RegistrationInfo.Description = description;
            definition.RegistrationInfo.Author = author;
            definition.Settings.ExecutionTimeLimit = executionTimeLimit;
            var trigger = (IDailyTrigger)definition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY);
            trigger.StartBoundary = startBoundary;
            trigger.DaysInterval = 1;
            var action = (IExecAction)definition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
            action.Path = "powershell.exe";
            action.Arguments = arguments;
            action.WorkingDirectory = workingDirectory ?? Path.GetDirectoryName(typeof(UtilityMethods).Assembly.Location);
            return definition;
        }
    }

    internal static class UtilityMethodsTask
    {
        /// <summary>
        /// The folder of the component installed by the product with the upgrade code; empty when
        /// it is not installed.
        /// </summary>
        public static string GetComponentPath(string upgradeCode, string componentId)
        {
            var path = new Utilities().GetMsiComponentPath(upgradeCode, componentId);
            return string.IsNullOrEmpty(path) ? path : Path.GetDirectoryName(path);
        }
    }
}
