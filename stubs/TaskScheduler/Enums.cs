// Stand-in for the enumerations of the Windows Task Scheduler 2.0 COM interop (taskschd.dll).
namespace TaskScheduler
{
    public enum _TASK_CREATION
    {
        TASK_VALIDATE_ONLY = 1,
        TASK_CREATE = 2,
        TASK_UPDATE = 4,
        TASK_CREATE_OR_UPDATE = 6,
        TASK_DISABLE = 8,
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0,
        TASK_LOGON_PASSWORD = 1,
        TASK_LOGON_S4U = 2,
        TASK_LOGON_INTERACTIVE_TOKEN = 3,
        TASK_LOGON_GROUP = 4,
        TASK_LOGON_SERVICE_ACCOUNT = 5,
        TASK_LOGON_INTERACTIVE_TOKEN_OR_PASSWORD = 6,
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_LUA = 0,
        TASK_RUNLEVEL_HIGHEST = 1,
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0,
        TASK_ACTION_COM_HANDLER = 5,
        TASK_ACTION_SEND_EMAIL = 6,
        TASK_ACTION_SHOW_MESSAGE = 7,
    }

    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_EVENT = 0,
        TASK_TRIGGER_TIME = 1,
        TASK_TRIGGER_DAILY = 2,
        TASK_TRIGGER_WEEKLY = 3,
        TASK_TRIGGER_MONTHLY = 4,
        TASK_TRIGGER_MONTHLYDOW = 5,
        TASK_TRIGGER_IDLE = 6,
        TASK_TRIGGER_REGISTRATION = 7,
        TASK_TRIGGER_BOOT = 8,
        TASK_TRIGGER_LOGON = 9,
        TASK_TRIGGER_SESSION_STATE_CHANGE = 11,
    }
}
