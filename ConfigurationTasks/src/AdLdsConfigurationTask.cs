/*
 * Recreates an AD LDS instance for the global phonebook and then hands it to the phonebook
 * configuration in UpdateDACFx.Setup. DoWork returns early when the IpPbxCDS service is absent or
 * this is a container installation. Otherwise it removes any existing instance and writes an
 * answer file built by UpdateDACFx.Setup to the temp folder. It then runs adaminstall.exe with
 * that file, sets the service's recovery options and finally calls the phonebook configuration.
 * Both installer runs go through ExecuteCommand, and any text the tool writes to standard error
 * counts as failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataClientLib.Data;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataSharedLib.Exceptions;
using UpdateDACFx = SWConfigDataUpdateLib.UpdateDACFx;

namespace ConfigurationTasks
{
    /// <summary>
    /// Task run by the configuration engine; ValidateParameter always passes, so only the checks
    /// inside DoWork decide whether anything happens.
    /// </summary>
    [ConfigurationTask]
    public class AdLdsConfigurationTask : IpPbxBaseConfigurationTask
    {
        /// <summary>
        /// Service name of the instance; the same name is used for the recovery options and for
        /// ConfigureVelvodexGlobalPhonebook, so it must match what the answer file creates.
        /// </summary>
        private readonly string ldapServiceName = "ADAM_" + Properties.Resources.GlobalPhonebookService;

        private const string DefaultDn = "O=velvodex";
        private const int DefaultLdapPort = 636;

        /// <summary>
        /// ValidateParameter is intended to check if all necessary Parameters and
        /// access to required external systems is available.
        /// It is the first method called in the InstallSequence.
        /// </summary>
        /// <returns>true if all validations were successfully</returns>
        public override bool ValidateParameter()
        {
            LogMessage(TraceEventType.Information, "start...");

            // No parameters are read by this task, so validation has nothing to reject.
            return true;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");

            // exit task if required service is not available
            bool isIpPbxCdsIsInstalled = IpPbxServices.IsInstalled("IpPbxCDS");
            // A missing IpPbxCDS service ends the task without an error, and any existing instance
            // is left untouched.
            if (!isIpPbxCdsIsInstalled)
            {
                LogMessage(TraceEventType.Information, "{0} is not installed, skip this task.", "IpPbxCDS");
                return;
            }

            if (IsContainerInstallation)
            {
                LogMessage(TraceEventType.Information, "This is a container installation, skip this task.");
                return;
            }

            // The existing instance is removed first so the install starts from a clean state;
            // uninstall failures are only logged and do not stop the install attempt.
            UninstallAdLdsInstance();
            string unattendedFilename = CreateUnattendedFile();
            LogMessage(TraceEventType.Information, "Unattended file path: {0}", unattendedFilename);

            // On failure the method returns before the phonebook configuration, so that step only
            // runs after a successful install.
            if (!InstallAdLdsInstance(unattendedFilename))
            {
                LogMessage(TraceEventType.Error, "Install ADLDS failed");
                return; // abort execute task
            }
            // The answer file is removed only on the success path, after the installer has read
            // it.
            File.Delete(unattendedFilename);

            if (!new UpdateDACFx.Setup().ConfigureVelvodexGlobalPhonebook(ldapServiceName))
            {
                LogMessage(TraceEventType.Error, "Configure VelvodexGlobalPhonebook failed");
                return; // abort execute task
            }

            LogMessage(TraceEventType.Information, "finished");
        }

        /// <summary>
        /// Writes the answer file lines, one per line, to AdLdsUnattended.txt in the temp folder,
        /// replacing any earlier copy, and returns the full path for the /answer switch.
        /// </summary>
        private string CreateUnattendedFile()
        {
            // Get configuration file
            string[] configFileContent = new UpdateDACFx.Setup().GetAdLdsConfigFileContent(Properties.Resources.GlobalPhonebookService, Properties.Resources.GlobalPhonebookServiceDescription);

            // Write to file
            string filename = Path.GetTempPath() + @"AdLdsUnattended.txt";
            // File.Delete raises no error for a missing file, so a first run passes this step.
            File.Delete(Path.GetFullPath(filename));
            using (var sw = new StreamWriter(filename))
            {
                foreach (var line in configFileContent)
                {
                    sw.WriteLine(line);
                }
            }

            return Path.GetFullPath(filename);
        }

        /// <summary>
        /// Runs the AD LDS uninstaller quietly and forced for the named instance. Standard error
        /// output and exceptions are both logged, but nothing is returned, so DoWork proceeds
        /// either way.
        /// </summary>
        private void UninstallAdLdsInstance()
        {
            var filename = Environment.ExpandEnvironmentVariables(@"%systemroot%\ADAM\ADAMuninstall.exe");
            var arguments = @"/q /force /i:" +
                "VelvodexGlobalPhonebook";

            try
            {
                LogMessage(TraceEventType.Information, "Uninstalling Ad LDS role in progress...");
                string result = ExecuteCommand(filename, arguments);
                if (!string.IsNullOrEmpty(result))
                {
                    LogMessage(TraceEventType.Error, result);
                }
            }
            catch (Exception e)
            {
                LogException(TraceEventType.Error, e, "Uninstalling AD LDS instance failed!");
            }
        }

        /// <summary>
        /// Returns true only when adaminstall.exe writes nothing to standard error and no exception
        /// is raised; an empty path returns false without running anything.
        /// </summary>
        private bool InstallAdLdsInstance(string unattendedFilename)
        {
            if (string.IsNullOrEmpty(unattendedFilename))
            {
                return false;
            }

            var filename = Environment.ExpandEnvironmentVariables(@"%systemroot%\ADAM\adaminstall.exe");
            // The path is wrapped in quotes so a temp folder containing spaces still forms a
            // single argument.
            var arguments =
                             @"/answer:" + "\"" +
                             unattendedFilename + "\"";

            string result;
            try
            {
                LogMessage(TraceEventType.Information, "Installation of Ad LDS instance VelvodexGlobalPhonebook in progress...");
                result = ExecuteCommand(filename, arguments);
                // Recovery options are set right after the installer returns, before its output is
                // checked; ConfigureRecoveryOptions catches its own errors, so it never changes
                // the result.
                ConfigureRecoveryOptions();
            }
            catch (Exception e)
            {
                LogException(TraceEventType.Error, e, "Installing AD LDS instance failed!");
                return false;
            }

            // Example: an empty error string gives true; any error text is logged and gives false.
            bool success = string.IsNullOrEmpty(result);
            if (!success)
            {
                LogMessage(TraceEventType.Error, result);
            }

            return success;
        }

        /// <summary>
        /// Opens the instance's service by ldapServiceName and applies default recovery options to
        /// its handle; a missing service or a native failure is only logged.
        /// </summary>
        private void ConfigureRecoveryOptions()
        {
            try
            {
                using ServiceController ldapService = new ServiceController(ldapServiceName);

                NativeMethods.SetDefaultRecoveryOptions(ldapService.ServiceHandle);
            }
            catch (Exception e)
            {
                LogException(TraceEventType.Error, e, "Could not configure ADLDS service recovery options.");
            }
          
        }

        /// <summary>
        /// Starts the program hidden with both streams redirected, waits for it to exit and returns
        /// everything it wrote to standard error. Standard output is read and discarded, and the
        /// exit code is not examined, so callers treat empty error text as success.
        /// </summary>
        private string ExecuteCommand(string filename, string arguments)
        {
            using (var procHandle = System.Diagnostics.Process.Start(new ProcessStartInfo
            {
                FileName = filename,
                Arguments = arguments,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            }))
            {
                // Standard error is drained in the background while standard output is read, so
                // neither full pipe can block the child and hang the wait.
                var errorResult = procHandle.StandardError.ReadToEndAsync();
                procHandle.StandardOutput.ReadToEnd();
                procHandle.WaitForExit();

                // The task has finished once the process has exited and the stream has ended; an
                // empty string means the tool reported no error.
                return errorResult.Result;
            }
        }
    }
}
