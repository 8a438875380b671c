using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace IpPbxConfigurationEngine
{
    /// <summary>
    /// Loads a task file, builds and queues tasks, and runs them with progress and log events.
    /// </summary>
    public interface IConfigurationEngine : IDisposable
    {
        IEnumerable<string> TaskNames { get; }

        /// <summary>
        /// Null until a configuration file has loaded successfully.
        /// </summary>
        string TaskConfigurationFile { get; }

        Queue<IConfigurationTask> TaskQueue { get; }

        /// <summary>
        /// Shared parameters copied into every task created afterwards.
        /// </summary>
        IDictionary<string, object> Parameters { get; }

        /// <summary>
        /// Overrides config file values per task, but only while a configuration document is
        /// loaded.
        /// </summary>
        IDictionary<string, object> CommandLineParameters { get; }

        event EventHandler<QueueProgressChangedEventArgs> TaskQueueProgressChanged;
        event EventHandler<QueueTaskCompletedEventArgs> TaskQueueFinished;
        event EventHandler<LogMessageEventArgs> MessageLogged;

        /// <summary>
        /// Returns null when no task type is registered under the name.
        /// </summary>
        IConfigurationTask CreateTask(string taskName);

        void RunQueue();

        /// <summary>
        /// Blocks until every queued task has run; a task exception propagates to the caller.
        /// </summary>
        void RunQueue(object userStateValue);

        void RunQueueAsync();

        /// <summary>
        /// Runs on a background worker; errors arrive in TaskQueueFinished instead of being thrown.
        /// </summary>
        void RunQueueAsync(object userStateValue);

        /// <summary>
        /// [API] Log a message.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="eventType">Trace event type</param>
        /// <param name="message">Message to log</param>
        void LogTaskMessage(IConfigurationTask task, string taskMethodName,
            TraceEventType eventType, string message);

        /// <summary>
        /// [API] Log a message.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="eventType">Trace event type</param>
        /// <param name="message">Message to log</param>
        /// <param name="arguments"></param>
        void LogTaskMessage(IConfigurationTask task, string taskMethodName,
            TraceEventType eventType, string message, params object[] arguments);

        /// <summary>
        /// [API] Log a task exception.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="eventType">Trace event type</param>
        /// <param name="exception">Exception to log</param>
        /// <param name="message">Message</param>
        void LogTaskException(IConfigurationTask task, string taskMethodName,
            TraceEventType eventType, Exception exception, string message);

        /// <summary>
        /// [API] Log a task exception.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="eventType">Trace event type</param>
        /// <param name="exception">Exception to log</param>
        /// <param name="message">Message</param>
        /// <param name="arguments"></param>
        void LogTaskException(IConfigurationTask task, string taskMethodName,
            TraceEventType eventType, Exception exception, string message, params object[] arguments);

        /// <summary>
        /// Validation errors and unresolved task types throw. With queueTasks false, only the types
        /// and global parameters are loaded.
        /// </summary>
        void LoadTaskConfiguration(string configurationFile, bool queueTasks);

        /// <summary>
        /// Returns the first queued task with a matching name, or null when no queued task has it.
        /// </summary>
        IConfigurationTask GetTask(string taskName);

        /// <summary>
        /// Validate all queued task parameters. This allows calling client to validate all task parameters
        /// BEFORE running the first task to avoid premature failure. Since validating parameters can have
        /// side effects all loaded tasks are forced to validate their parameters even if a previous task
        /// would alter the environment.
        /// </summary>
        /// <returns></returns>
        bool ValidateQueuedTaskParameter();
    }
}
