// Stand-in for the enumerations of the Windows Task Scheduler 2.0 COM interop (taskschd.dll): the
// members its callers use, with their Windows values.
namespace TaskScheduler
{
    public enum _TASK_CREATION
    {
        TASK_CREATE = 2,
        TASK_UPDATE = 4,
        TASK_CREATE_OR_UPDATE = 6,
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_PASSWORD = 1,
        TASK_LOGON_S4U = 2,
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_LUA = 0,
        TASK_RUNLEVEL_HIGHEST = 1,
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0,
    }

    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_DAILY = 2,
    }
}
