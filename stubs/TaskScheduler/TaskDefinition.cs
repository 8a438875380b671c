// Stand-in for the task definition objects of the Windows Task Scheduler 2.0 COM interop: plain
// objects that ITaskService.NewTask hands out and the stand-in's task store saves.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaskScheduler
{
    internal class TaskDefinition : ITaskDefinition
    {
        public IRegistrationInfo RegistrationInfo { get; set; } = new RegistrationInfo();

        public IPrincipal Principal { get; set; } = new Principal();

        public ITaskSettings Settings { get; set; } = new TaskSettings();

        public ITriggerCollection Triggers { get; set; } = new TriggerCollection();

        public IActionCollection Actions { get; set; } = new ActionCollection();
    }

    internal class RegistrationInfo : IRegistrationInfo
    {
        public string Author { get; set; }

        public string Description { get; set; }
    }

    internal class Principal : IPrincipal
    {
        public string UserId { get; set; }

        public _TASK_LOGON_TYPE LogonType { get; set; }

        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    internal class TaskSettings : ITaskSettings
    {
        public string ExecutionTimeLimit { get; set; } = "PT72H";
    }

    internal class Trigger : IDailyTrigger
    {
        public string StartBoundary { get; set; }

        public short DaysInterval { get; set; } = 1;
    }

    internal class TriggerCollection : ITriggerCollection
    {
        private readonly List<ITrigger> triggers = new List<ITrigger>();

        /// <summary>
        /// The type is ignored here, so this always makes a daily trigger; the service creates a
        /// trigger of the requested kind.
        /// </summary>
        public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            var trigger = new Trigger();
            this.triggers.Add(trigger);
            return trigger;
        }

        public IEnumerator GetEnumerator() => this.triggers.GetEnumerator();
    }

    internal class ExecAction : IExecAction
    {
        public string Path { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }
    }

    internal class ActionCollection : IActionCollection
    {
        private readonly List<IAction> actions = new List<IAction>();

        public IAction Create(_TASK_ACTION_TYPE type)
        {
            // Only program actions can be run here; the other kinds are deprecated or need COM.
            if (type != _TASK_ACTION_TYPE.TASK_ACTION_EXEC)
            {
                throw new NotSupportedException("The task scheduler stand-in supports only TASK_ACTION_EXEC actions.");
            }

            var action = new ExecAction();
            this.actions.Add(action);
            return action;
        }

        public IEnumerator GetEnumerator() => this.actions.GetEnumerator();
    }
}
