// Stand-in for the task store of the Windows Task Scheduler service: one local XML file holding every
// registered task. Its path is the application setting TaskSchedulerStoreFile (environment variables
// expanded, a relative path taken in the common application data folder).
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler
{
    public static class TaskStore
    {
        private static readonly object StoreLock = new object();

        public static string FileName { get; set; } = DefaultFileName();

        private static string DefaultFileName()
        {
            var setting = ConfigurationManager.AppSettings["TaskSchedulerStoreFile"];
            if (string.IsNullOrWhiteSpace(setting))
            {
                setting = Path.Combine("Velvodex", "ScheduledTasks.xml");
            }

            // A relative path lies in the common application data folder, whatever the working folder.
            var path = Environment.ExpandEnvironmentVariables(setting).Replace('\\', Path.DirectorySeparatorChar);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
        }

        internal static RegisteredTask Read(string taskPath)
        {
            lock (StoreLock)
            {
                var element = Find(Load(), taskPath);
                return element == null ? null : FromXml(element);
            }
        }

        internal static void Write(RegisteredTask task)
        {
            lock (StoreLock)
            {
                var document = Load();
                Find(document, task.Path)?.Remove();
                document.Root.Add(ToXml(task));
                Save(document);
            }
        }

        internal static bool Delete(string taskPath)
        {
            lock (StoreLock)
            {
                var document = Load();
                var element = Find(document, taskPath);
                if (element == null)
                {
                    return false;
                }

                element.Remove();
                Save(document);
                return true;
            }
        }

        private static XDocument Load()
        {
            return File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("ScheduledTasks"));
        }

        private static void Save(XDocument document)
        {
            var directory = Path.GetDirectoryName(FileName);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            document.Save(FileName);
        }

        private static XElement Find(XDocument document, string taskPath)
        {
            return document.Root.Elements("Task").FirstOrDefault(e => string.Equals((string)e.Attribute("Path"), taskPath, StringComparison.OrdinalIgnoreCase));
        }

        private static XElement ToXml(RegisteredTask task)
        {
            var definition = task.Definition;
            return new XElement("Task",
                new XAttribute("Path", task.Path),
                new XAttribute("Author", definition.RegistrationInfo.Author ?? string.Empty),
                new XAttribute("Description", definition.RegistrationInfo.Description ?? string.Empty),
                new XAttribute("UserId", definition.Principal.UserId ?? string.Empty),
                new XAttribute("LogonType", definition.Principal.LogonType),
                new XAttribute("RunLevel", definition.Principal.RunLevel),
                new XAttribute("ExecutionTimeLimit", definition.Settings.ExecutionTimeLimit ?? string.Empty),
                new XAttribute("LastRunTime", task.LastRunTime.ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("LastTaskResult", task.LastTaskResult),
                definition.Triggers.Cast<Trigger>().Select(t => new XElement("Trigger",
                    new XAttribute("StartBoundary", t.StartBoundary ?? string.Empty),
                    new XAttribute("DaysInterval", t.DaysInterval))),
                definition.Actions.Cast<IExecAction>().Select(a => new XElement("Exec",
                    new XAttribute("Path", a.Path ?? string.Empty),
                    new XAttribute("Arguments", a.Arguments ?? string.Empty),
                    new XAttribute("WorkingDirectory", a.WorkingDirectory ?? string.Empty))));
        }

        private static RegisteredTask FromXml(XElement element)
        {
            var definition = new TaskDefinition();
            definition.RegistrationInfo.Author = (string)element.Attribute("Author");
            definition.RegistrationInfo.Description = (string)element.Attribute("Description");
            definition.Principal.UserId = (string)element.Attribute("UserId");
            definition.Principal.LogonType = (_TASK_LOGON_TYPE)Enum.Parse(typeof(_TASK_LOGON_TYPE), (string)element.Attribute("LogonType"));
            definition.Principal.RunLevel = (_TASK_RUNLEVEL)Enum.Parse(typeof(_TASK_RUNLEVEL), (string)element.Attribute("RunLevel"));
            definition.Settings.ExecutionTimeLimit = (string)element.Attribute("ExecutionTimeLimit");
            foreach (var t in element.Elements("Trigger"))
            {
                var trigger = (IDailyTrigger)definition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY);
                trigger.StartBoundary = (string)t.Attribute("StartBoundary");
                trigger.DaysInterval = (short)(int)t.Attribute("DaysInterval");
            }

            foreach (var a in element.Elements("Exec"))
            {
                var action = (IExecAction)definition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                action.Path = (string)a.Attribute("Path");
                action.Arguments = (string)a.Attribute("Arguments");
                action.WorkingDirectory = (string)a.Attribute("WorkingDirectory");
            }

            return new RegisteredTask((string)element.Attribute("Path"), definition)
            {
                LastRunTime = DateTime.Parse((string)element.Attribute("LastRunTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                LastTaskResult = (int)element.Attribute("LastTaskResult"),
            };
        }
    }
}
