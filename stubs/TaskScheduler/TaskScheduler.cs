// Stand-in for the Task Scheduler service coclass of the Windows Task Scheduler 2.0 COM interop:
// tasks registered through its folders are kept in the stand-in's task file (see TaskStore), and
// running a task starts its program actions.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    public class TaskScheduler : ITaskService
    {
        public void Connect(object serverName, object user, object domain, object password)
        {
            // Only the local task service exists here; a named remote server cannot be reached.
            if (serverName is string name && name.Length > 0 && !name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("The remote task service cannot be reached.", unchecked((int)0x800706BA));
            }
        }

        public ITaskFolder GetFolder(string path)
        {
            return new TaskFolder(string.IsNullOrEmpty(path) ? "\\" : path);
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }
    }

    internal class TaskFolder : ITaskFolder
    {
        private const int AlreadyExists = unchecked((int)0x800700B7);

        public TaskFolder(string path)
        {
            this.Path = path;
        }

        public string Path { get; }

        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition pDefinition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            var taskPath = this.TaskPath(path);
            var exists = TaskStore.Read(taskPath) != null;
            var creation = (_TASK_CREATION)flags;
            if (exists && (creation & _TASK_CREATION.TASK_UPDATE) == 0)
            {
                throw new COMException("Cannot create a file when that file already exists.", AlreadyExists);
            }

            if (!exists && (creation & _TASK_CREATION.TASK_CREATE) == 0)
            {
                throw new FileNotFoundException("The system cannot find the file specified.", taskPath);
            }

            pDefinition.Principal.LogonType = logonType;
            if (userId != null && userId != Type.Missing)
            {
                pDefinition.Principal.UserId = userId.ToString();
            }

            var task = new RegisteredTask(taskPath, pDefinition);
            TaskStore.Write(task);
            return task;
        }

        public void DeleteTask(string name, int flags)
        {
            if (!TaskStore.Delete(this.TaskPath(name)))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", name);
            }
        }

        private string TaskPath(string name)
        {
            return name.StartsWith("\\", StringComparison.Ordinal) ? name : this.Path.TrimEnd('\\') + "\\" + name;
        }
    }

    internal class RegisteredTask : IRegisteredTask
    {
        public RegisteredTask(string path, ITaskDefinition definition)
        {
            this.Path = path;
            this.Definition = definition;
        }

        public string Path { get; }

        public ITaskDefinition Definition { get; }

        public DateTime LastRunTime { get; set; }

        public int LastTaskResult { get; set; }

        /// <summary>
        /// Starts the program actions without waiting for them, as the service does; a program that
        /// cannot be started shows in the task's last result, not as an exception.
        /// </summary>
        public void Run(object parameters)
        {
            this.LastRunTime = DateTime.Now;
            this.LastTaskResult = 0;
            foreach (IExecAction action in this.Definition.Actions)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(action.Path, action.Arguments ?? string.Empty)
                    {
                        UseShellExecute = false,
                        WorkingDirectory = action.WorkingDirectory ?? string.Empty,
                    })?.Dispose();
                }
                catch (Exception ex)
                {
                    this.LastTaskResult = ex.HResult;
                }
            }

            TaskStore.Write(this);
        }
    }
}
