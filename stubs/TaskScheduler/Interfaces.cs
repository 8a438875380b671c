// Stand-in for the interfaces of the Windows Task Scheduler 2.0 COM interop (taskschd.dll): the
// members that the callers in this repository use.
namespace TaskScheduler
{
    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);

        ITaskFolder GetFolder(string path);

        ITaskDefinition NewTask(uint flags);
    }

    public interface ITaskFolder
    {
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition pDefinition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);

        void DeleteTask(string name, int flags);
    }

    public interface IRegisteredTask
    {
        /// <summary>
        /// This stub's Run returns nothing, while the interop's Run returns an IRunningTask.
        /// </summary>
        void Run(object parameters);
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; set; }

        IPrincipal Principal { get; set; }

        ITaskSettings Settings { get; set; }

        ITriggerCollection Triggers { get; set; }

        IActionCollection Actions { get; set; }
    }

    public interface IRegistrationInfo
    {
        string Author { get; set; }

        string Description { get; set; }
    }

    public interface IPrincipal
    {
        string UserId { get; set; }

        _TASK_LOGON_TYPE LogonType { get; set; }

        _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public interface ITaskSettings
    {
        string ExecutionTimeLimit { get; set; }
    }

    public interface ITriggerCollection : System.Collections.IEnumerable
    {
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
    }

    public interface ITrigger
    {
        string StartBoundary { get; set; }
    }

    public interface IDailyTrigger : ITrigger
    {
        short DaysInterval { get; set; }
    }

    public interface IActionCollection : System.Collections.IEnumerable
    {
        IAction Create(_TASK_ACTION_TYPE type);
    }

    public interface IAction
    {
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }

        string Arguments { get; set; }

        string WorkingDirectory { get; set; }
    }
}
