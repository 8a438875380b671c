/*
 * Registers a Windows Task Scheduler task named DeleteCDRs whose arguments run the
 * RemoveCdrFiles.ps1 script. DoWork skips container and PowerCloud installations. Otherwise it
 * deletes any existing task of that name and then creates it again, so each run replaces the
 * earlier registration. The account name and password come from the DeleteCdrsUserName and
 * DeleteCdrsPassword parameters, which ValidateParameter requires. Both steps open their own
 * connection to the root task folder and only log their failures.
 */
using System;
using System.Diagnostics;
using System.IO;
using IpPbxConfigurationEngine;
using TaskScheduler;
using _TASK_ACTION_TYPE = TaskScheduler._TASK_ACTION_TYPE;
using _TASK_LOGON_TYPE = TaskScheduler._TASK_LOGON_TYPE;
using System.Security.Principal;

namespace ConfigurationTasks
{
    [ConfigurationTask]
    public class DeleteCdrsConfigTask : IpPbxBaseConfigurationTask
    {
        private const string ScheduledTaskName = "DeleteCDRs";
        private const string ScheduledTaskDescription = "The task will delete the CDRs on a daily basis, based on the user configured maximum file age.";
        private const string ScheduledTaskAuthor = "IpPbx";

        /// <summary>
        /// ValidateParameter is intended to check if all necessary Parameters and
        /// access to required external systems is available.
        /// It is the first method called in the InstallSequence.
        /// </summary>
        /// <returns>true if all validations were successfully</returns>
        public override bool ValidateParameter()
        {
            LogMessage(TraceEventType.Information, "start");
            bool bResult = true;

            bResult &= base.ValidateParameter();
            bResult &= IsParameterPresent("DeleteCdrsUserName");
            bResult &= IsParameterPresent("DeleteCdrsPassword");

            LogMessage(TraceEventType.Information, "done, result={0}", bResult);
            return bResult;
        }

        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");

            if (IsContainerInstallation)
            {
                LogMessage(TraceEventType.Information, "Container Installation --> skipping scheduled task creation.");
                return;
            }

            if (IsPowerCloudMode)
            {
                LogMessage(TraceEventType.Information, "PowerCloud Installation --> skipping scheduled task creation.");
                return;
            }

            // Deleting first lets registration with TASK_CREATE succeed, because that flag does
            // not replace an existing task of the same name.
            DeleteTask();

            CreateTask();

            LogMessage(TraceEventType.Information, "finished");
        }

        private void CreateTask()
        {
            try
            {
                ITaskService objService = new TaskScheduler.TaskScheduler();
                // Type.Missing for every argument connects to the local Task Scheduler as the
                // current user.
                objService.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                ITaskFolder objFolder = objService.GetFolder("\\");

                // Arguments are the description, the author, the script arguments, a start
                // boundary of today at 00:30 in yyyy-MM-ddTHH:mm:ss form, null, and "PT2M", an ISO
                // 8601 duration of two minutes.
                ITaskDefinition objTask = UtilityMethods.CreateTaskDefinition(
                    objService,
                    ScheduledTaskDescription,
                    ScheduledTaskAuthor,
                    "-ExecutionPolicy Bypass -file RemoveCdrFiles.ps1 ",
                    DateTime.Now.ToString("yyyy-MM-dd") + "T00:30:00",
                    null,
                    "PT2M");

                object accountName;
                var userNameFound = Parameters.TryGetValue("DeleteCdrsUserName", out accountName);

                object accountPassword;
                var passwordFound = Parameters.TryGetValue("DeleteCdrsPassword", out accountPassword);

                // Validation already requires both parameters; if either is missing anyway, this
                // throws into the catch below, which logs it.
                if (!userNameFound || !passwordFound)
                {
                    throw new InvalidOperationException("Not able to retrieve account credentials for the DeleteCrds scheduled task!");
                }

                LogMessage(TraceEventType.Information, "Now trying to register the new task.");
                // TASK_LOGON_S4U runs the task under the given account without the service storing
                // its password.
                var newTask = objFolder.RegisterTaskDefinition(ScheduledTaskName, objTask, (int)_TASK_CREATION.TASK_CREATE, accountName, accountPassword, _TASK_LOGON_TYPE.TASK_LOGON_S4U, Type.Missing);
                // Run with null parameters starts the task at once instead of waiting for its
                // first start time.
                LogMessage(TraceEventType.Information, "Now trying to run the new task.");
                
                // run the task
                newTask.Run(null);

                LogMessage(TraceEventType.Information, "Created and run scheduled task '{0}' on user '{1}'.", ScheduledTaskName, accountName);
            }
            catch (Exception e)
            {
                // Any failure, including a rejected account, is logged with its message only and
                // not rethrown, so setup continues.
                LogMessage(TraceEventType.Error, "Could not create and run scheduled task '{0}'. Exception: {1}", ScheduledTaskName, e.Message);
            }
        }

        /// <summary>
        /// Removes the DeleteCDRs task from the root folder. A task that does not exist raises
        /// FileNotFoundException, which is ignored, and other errors are logged only as warnings.
        /// </summary>
        private void DeleteTask()
        {
            try
            {
                ITaskService objService = new TaskScheduler.TaskScheduler();
                objService.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                ITaskFolder objFolder = objService.GetFolder("\\");

                objFolder.DeleteTask(ScheduledTaskName, 0);

                LogMessage(TraceEventType.Information, "Deleted scheduled task '{0}'.", ScheduledTaskName);
            }
            catch (FileNotFoundException)
            {
                // not found, that means everything is ok
            }
            catch (Exception e)
            {
                LogMessage(TraceEventType.Warning, "Could not delete scheduled task '{0}'. Exception: {1}", ScheduledTaskName, e.Message);
            }
        }


    }
}
