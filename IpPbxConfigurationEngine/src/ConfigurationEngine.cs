using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Globalization;

namespace IpPbxConfigurationEngine
{
    /// <summary>
    /// Runs a queue of configuration tasks loaded from an XML task file or created by name, and
    /// reports progress and log messages through events.
    /// </summary>
    public class ConfigurationEngine : IConfigurationEngine, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Set after each task runs; when non-empty, DoWork skips every later task whose name does
        /// not match it exactly (ordinal compare).
        /// </summary>
        private string nextTaskToExecute;
        private BackgroundWorker backgroundWorker;
        private bool disposed;
        /// <summary>
        /// Values from here are written over config file values in each task created while a
        /// configuration document is loaded, so the command line wins.
        /// </summary>
        private readonly Dictionary<String, Object> commandLineParameters = new Dictionary<String, Object>();
        /// <summary>
        /// Global parameters; LoadGlobalParameter uses Add, so a name already present (or a
        /// duplicate in the file) throws ArgumentException.
        /// </summary>
        private readonly Dictionary<String, Object> parameters = new Dictionary<String, Object>();
        /// <summary>
        /// Queue with tasks to be processed.
        /// </summary>
        private readonly Queue<IConfigurationTask> taskQueue = new Queue<IConfigurationTask>();
        /// <summary>
        /// Dictionary with all loadable taks types.
        /// </summary>
        private readonly Dictionary<string, Type> taskTypes = new Dictionary<string, Type>();
        private XmlDocument taskConfigurationDocument;
        private string taskConfigurationFile;
        /// <summary>
        /// Last task validated or run; reported as the last task when a background run completes,
        /// and named in the error log when a task throws.
        /// </summary>
        private IConfigurationTask currentTask;
        #endregion
        #region Public properties
        public ConfigurationEngine()
        {
        }

        protected Object UserState { get; set; }
        #endregion
        /// <summary>
        /// All task names (names from config are used if available, falling back to custom type names)
        /// </summary>
        public IEnumerable<string> TaskNames => taskTypes.Keys.AsEnumerable();

        public string TaskConfigurationFile => taskConfigurationFile;

        public Queue<IConfigurationTask> TaskQueue => taskQueue;

        public IDictionary<string, object> Parameters => parameters;

        public IDictionary<string, object> CommandLineParameters => commandLineParameters;

        #region Events
        public event EventHandler<QueueProgressChangedEventArgs> TaskQueueProgressChanged;
        public event EventHandler<QueueTaskCompletedEventArgs> TaskQueueFinished;
        public event EventHandler<LogMessageEventArgs> MessageLogged;
        #endregion
        /// <summary>
        /// Returns null for an unknown name. Each call builds a new instance, so the same task name
        /// can be queued more than once.
        /// </summary>
        public IConfigurationTask CreateTask(string taskName)
        {
            // Scans loaded assemblies only when no task type is known yet; once any type is
            // registered, later-loaded assemblies are not scanned.
            if (taskTypes.Count == 0)
            {
                RetrieveLoadedTaskTypes();
            }
            if (TaskNames.Contains(taskName))
            {
                // The cast requires every registered task type to derive from
                // BaseConfigurationTask and have a public parameterless constructor.
                BaseConfigurationTask task = (BaseConfigurationTask)Activator.CreateInstance(taskTypes[taskName]);
                task.Engine = this; // set owning engine
                task.Name = taskName; // set task name (task instance can be used multiple times, so each instance knows its name)
                // fill in global parameters
                foreach (KeyValuePair<string, object> item in Parameters)
                {
                    // Add throws if the task already holds a parameter with the same key as a
                    // global parameter.
                    task.Parameters.Add(item);
                }
                // if task parameters are available, fill the parameter collection
                if (taskConfigurationDocument != null)
                {
                    XmlNamespaceManager nsm = new XmlNamespaceManager(new NameTable());
                    nsm.AddNamespace("def", "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration");
                    var xpath = string.Format(CultureInfo.InvariantCulture, "/def:IpPbxConfiguration/def:Task[@Id=\"{0}\"]",
                        taskName);
                    // The Id value goes into the XPath without escaping, so a task name containing
                    // a double quote breaks the query. If no Task element matches, the node passed
                    // on is null.
                    XmlNode taskNode = taskConfigurationDocument.SelectSingleNode(xpath, nsm);
                    task.PopulateParameterCollection(taskNode);
                    // load command line parameters after config file parameters to allow overwrite
                    // config file parameters by command line.
                    foreach (KeyValuePair<string, object> item in CommandLineParameters)
                    {
                        task.Parameters[item.Key] = item.Value;
                    }
                    // load condition evaluator from configuration
                    task.LoadConditionEvaluator(taskNode);
                }
                return task;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs queue synchronously by calling <see cref="ConfigurationEngine.DoWork"/>.
        /// Optionally provides an free object parameter, which is passed to the <see cref="IConfigurationTask"/> <see cref="IConfigurationTask.TaskFinished"/>
        /// and <see cref="IConfigurationTask.TaskProgressChanged"/> events.
        /// </summary>
        /// <param name="userStateValue"></param>
        public void RunQueue(object userStateValue)
        {
            UserState = userStateValue;
            // DoWork always returns true; a task failure comes out of here as an exception, and
            // TaskQueueFinished is then not raised.
            if (DoWork())
            {
                // Last() throws InvalidOperationException when the queue is empty.
                TaskQueueFinished?.Invoke(this,
                    new QueueTaskCompletedEventArgs(TaskQueue.Last(), null, false, userStateValue, null));
            }
        }

        /// <summary>
        /// Runs queue synchronous by calling <see cref="ConfigurationEngine.DoWork"/>
        /// </summary>
        public void RunQueue()
        {
            RunQueue(null);
        }

        /// <summary>
        /// Runs queue asynchronously by calling <see cref="ConfigurationEngine.DoWork"/>
        /// </summary>
        public void RunQueueAsync()
        {
            RunQueueAsync(null);
        }
        /// <summary>
        /// Runs queue asynchronously with userStateValue by calling <see cref="ConfigurationEngine.DoWork"/>.
        /// Assigns the passed userStateValue to the ConfigurationEngine.UserState and passes that object
        /// to the <see cref="IConfigurationTask"/> events.
        /// </summary>
        /// <param name="userStateValue">An optional userState object which is passed to the events.</param>
        public void RunQueueAsync(Object userStateValue)
        {
            UserState = userStateValue;
            // A new worker is made on every call; only the most recent one is disposed in Dispose.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync(userStateValue);
        }
        /// <summary>
        /// Loads the specified XML task configuration file, validated against the schemas found beside the assembly,
        /// loads the global parameters and the configured task types and optionally stores the tasks in the engines TaskQueue.
        /// </summary>
        /// <param name="configurationFile">Path to the task configuration file</param>
        /// <param name="queueTasks">Whether to queue the specified taks</param>
        public void LoadTaskConfiguration(string configurationFile, bool queueTasks)
        {
            LogMessage(TraceEventType.Verbose, "Loading {0}", configurationFile);
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Setting XmlResolver to null keeps external DTDs and entities from being fetched
                // while the DTD is still parsed.
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = null;
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationEventHandler += OnConfigFileValidationError;
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                XmlNamespaceManager nsMgr = new XmlNamespaceManager(new NameTable());
                nsMgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
                // Every .xsd beside the assembly is added under its targetNamespace. A file with
                // no xs:schema root makes SelectSingleNode return null and throws.
                foreach (string xsdFile in Directory.GetFiles(assemblyLocation, "*.xsd"))
                {
                    XPathDocument doc = new XPathDocument(xsdFile);
                    string ns =
                        doc.CreateNavigator()
                            .SelectSingleNode("xs:schema", nsMgr)
                            .GetAttribute("targetNamespace", string.Empty);
                    settings.Schemas.Add(ns, xsdFile);
                }
                // Any validation error is thrown from OnConfigFileValidationError and ends the
                // load inside this block.
                using (XmlReader reader = XmlReader.Create(configurationFile, settings))
                {
                    taskConfigurationDocument = new XmlDocument();
                    taskConfigurationDocument.Load(reader);
                    taskConfigurationFile = configurationFile;
                }
                // Global parameters must be loaded before the queue is filled, because CreateTask
                // copies them into each task.
                LoadGlobalParameter();
                // load all configured task types from the configuration file
                RetrieveTaskTypesFromConfiguration();
                // insert the configured tasks into the ProcessingQueue
                if (queueTasks)
                {
                    PopulateTaskQueueFromConfiguration();
                }
            }
            catch (IOException ex)
            {
                LogMessage(TraceEventType.Error, "Error loading configuration file: {0}", ex.ToString());
                if (ex.InnerException != null)
                {
                    LogMessage(TraceEventType.Error, ex.InnerException.ToString());
                }
                throw;
            }
        }

        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="eventType">Trace event type</param>
        /// <param name="message">Message to log</param>
        public void LogTaskMessage(IConfigurationTask task, string taskMethodName,
            TraceEventType eventType, string message)
        {
            LogTaskMessage(task, taskMethodName, eventType, message, null);
        }

        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="traceEventType">Trace event type</param>
        /// <param name="message">Message to log</param>
        /// <param name="arguments">List of arguments</param>
        public void LogTaskMessage(IConfigurationTask task, string taskMethodName,
            TraceEventType traceEventType, string message, params Object[] arguments)
        {
            if (MessageLogged != null)
            {
                LogMessageEventArgs logMsg = new LogMessageEventArgs();
                logMsg.TraceEventType = traceEventType;
                // GetMethodName(0) gives the name of this method, not the task's caller. The
                // caller is carried in taskMethodName instead.
                logMsg.MethodName = GetMethodName(0);
                if (arguments != null)
                {
                    // message is used as a format string, so literal braces in it must be doubled.
                    logMsg.Message = string.Format(CultureInfo.InvariantCulture, message,
                        arguments);
                }
                else
                {
                    logMsg.Message = message;
                }
                // prepend the calling method name of the task
                logMsg.Message = string.Format(CultureInfo.InvariantCulture, "{0}: {1}", taskMethodName,
                    logMsg.Message);
                MessageLogged(this, logMsg);
            }
        }

        /// <summary>
        /// Log a task exception.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="traceEventType">Trace event type</param>
        /// <param name="exception">Exception to log</param>
        /// <param name="message">Message</param>
        public void LogTaskException(IConfigurationTask task, string taskMethodName,
            TraceEventType traceEventType, Exception exception, string message)
        {
            LogTaskException(task, taskMethodName, traceEventType, exception, message, null);
        }

        /// <summary>
        /// Log a task exception.
        /// </summary>
        /// <param name="task">Task instance calling this method.</param>
        /// <param name="taskMethodName">Name of the calling method of task</param>
        /// <param name="traceEventType">Trace event type</param>
        /// <param name="exception">Exception to log</param>
        /// <param name="message">Message</param>
        /// <param name="arguments">List of arguments</param>
        public void LogTaskException(IConfigurationTask task, string taskMethodName,
            TraceEventType traceEventType, Exception exception, string message, params Object[] arguments)
        {
            if (MessageLogged != null)
            {
                LogMessageEventArgs logMsg = new LogMessageEventArgs();
                logMsg.TraceEventType = traceEventType;
                logMsg.MethodName = GetMethodName(0);
                if (arguments != null)
                {
                    logMsg.Message = string.Format(CultureInfo.InvariantCulture, message,
                        arguments);
                }
                else
                {
                    logMsg.Message = message;
                }
                // prepend the calling method name of the task
                logMsg.Message = string.Format(CultureInfo.InvariantCulture, "{0}: {1}", taskMethodName,
                    logMsg.Message);
                logMsg.Exception = exception;
                MessageLogged(this, logMsg);
            }
        }

        /// <summary>
        /// Searches for the specified task name in a queued task and returns it
        /// </summary>
        /// <param name="taskName">Name of the Task to search for</param>
        /// <returns>Task or <c>null</c></returns>
        public IConfigurationTask GetTask(string taskName)
        {
            // Tasks must implement IConfigurationTask.Name
            // EG. Name from XML configuration file is assigned
            if (!TaskNames.Contains(taskName))
            {
                return null;
            }
            // TaskNames holds every known type, not only queued ones, so a known but unqueued name
            // finds no queued task and gives null.
            return TaskQueue.FirstOrDefault(task => task.Name == taskName);
        }

        /// <summary>
        /// Validate all parameters that are assigned to queued tasks
        /// </summary>
        /// <returns></returns>
        public bool ValidateQueuedTaskParameter()
        {
            // Validation does not stop at the first failure, so every queued task reports its own
            // result.
            bool retValue = true;
            int taskNumber = 1;
            foreach (var task in this.TaskQueue)
            {
                currentTask = task;
                // ValidateTask is called first so that && cannot skip validating later tasks once
                // one has failed.
                retValue = ValidateTask(task, ref taskNumber) && retValue;
            }
            return retValue;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing && backgroundWorker != null)
            {
                backgroundWorker.Dispose();
            }
            disposed = true;
        }
        #region Helper methods
        /// <summary>
        /// Invokes the TaskQueueProgressChanged event when defined
        /// </summary>
        /// <param name="task">The task just executed</param>
        /// <param name="percentProgress">The progress in percent</param>
        /// <param name="userStateValue">Custom state parameter</param>
        /// <param name="taskSkipped">Whether the execution of the task has been skipped</param>
        protected void ReportProgress(IConfigurationTask task, int percentProgress, Object userStateValue, 
                                        bool taskSkipped)
        {
            LogMessage(TraceEventType.Verbose, "TaskQueue progress {0}", percentProgress);
            TaskQueueProgressChanged?.Invoke(this, 
                new QueueProgressChangedEventArgs(task, percentProgress, userStateValue, ! taskSkipped));
        }

        /// <summary>
        /// Expose if a property keyword is found to use asterisk for output
        /// </summary>
        /// <param name="valueToCheck">to search in, eg. paramname</param>
        /// <param name="valueToObfuscate">to mask in output, eg. paramvalue</param>
        /// <returns></returns>
        internal static string IdentifyAndObfuscatePasswordString(string valueToCheck, string valueToObfuscate)
        {
            // Matching is case-insensitive and on a substring, so a name such as "DbPasswordHash"
            // is also masked; the mask keeps the value's length.
            if (valueToCheck.ToUpperInvariant().Contains("PASSWORD"))
            {
                return new string('*', valueToObfuscate.Length);
            }

            return valueToObfuscate;
        }
        /// <summary>
        /// Runs the queued tasks synchronously within the current thread.
        /// Since this method blocks event messages occurring in the main UI thread are not dispatched.
        /// Therefore it cannot be used for windows forms application, but is fine for console applications.
        /// To run the queue completely in the background, with complete UI responsiveness use RunQueueAsync method.
        /// </summary>
        internal bool DoWork()
        {
            LogMessage(TraceEventType.Information, "Start running tasks...");
            
            // taskNumber starts at 1, so progress is taskNumber*100/Count. Example: with 4 tasks
            // the reports are 25, 50, 75, 100.
            int taskNumber = 1;

            // process task queue
            foreach (var task in this.TaskQueue)
            {
                // skip task if requested by an earlier task
                if (!string.IsNullOrEmpty(this.nextTaskToExecute) && 
                        string.Compare(task.Name, this.nextTaskToExecute, StringComparison.Ordinal) != 0)
                {
                    // Skipped tasks still report progress, so percentages reach 100 even when a
                    // jump skips tasks.
                    ReportProgress(task, taskNumber++ * 100 / this.TaskQueue.Count, this.UserState, true);
                    continue;
                }

                // Task was not skipped
                currentTask = task;
                ExecuteTask(task, ref taskNumber);
            }
            return true;
        }

        /// <summary>
        /// Load global parameter of task configuration, which are not already set previously e.g. through
        /// commandline.
        /// </summary>
        private void LoadGlobalParameter()
        {
            LogMessage(TraceEventType.Information, "Start...");

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace("def", "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration");
            const string xPath = "/def:IpPbxConfiguration/def:GlobalParameter/def:Parameter";
            XmlNodeList paramList = taskConfigurationDocument.SelectNodes(xPath, nsmgr);
            LogMessage(TraceEventType.Information, "Found {0} global parameter.", paramList.Count);
            foreach (XmlNode paramNode in paramList)
            {
                // get param name
                string paramName = paramNode.Attributes["Name"].Value;
                string param = paramNode.InnerText;
                Parameters.Add(paramName, param);
                LogMessage(TraceEventType.Information, "Globalparameter: {0} = {1}", paramName, IdentifyAndObfuscatePasswordString(paramName, param));
            }
            LogMessage(TraceEventType.Information, "Done.");
        }
       
        /// <summary>
        /// Gets the method name
        /// </summary>
        /// <param name="skipFrames"></param>
        /// <returns></returns>
        private static string GetMethodName(int skipFrames)
        {
            StackTrace stackTrace = new StackTrace(true);
            // Frame 0 is this method, so skipFrames+1 skips it. Example: skipFrames 1 from
            // LogMessage gives LogMessage's caller.
            StackFrame frame = stackTrace.GetFrame(skipFrames + 1);
            return frame.GetMethod().Name;
        }

        private void OnConfigFileValidationError(Object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            LogMessage(TraceEventType.Error, @"configuration file validation error: {0},{1},{2}",
                e.Message, e.Exception, e.Severity);
            // Warnings are thrown as well as errors, so any schema validation event aborts the
            // load.
            throw e.Exception;
        }

        /// <summary>
        /// Search all loaded assemblies and cache all found task types for later use.
        /// </summary>
        private void RetrieveLoadedTaskTypes()
        {
            // first search executing assembly
            FindTaskTypes(Assembly.GetExecutingAssembly());
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                FindTaskTypes(assembly);
            }
        }

        private void FindTaskTypes(Assembly assembly)
        {

            try
            {
                Type[] assemblyTypes = assembly.GetTypes();
                foreach (Type type in assemblyTypes)
                {
                    // inherit is false, so a subclass of a task type is not registered unless it
                    // has the attribute itself.
                    object[] attribs = type.GetCustomAttributes(typeof(ConfigurationTaskAttribute), false);
                    if (attribs.Length != 0)
                    {
                        // An empty TaskName falls back to the type's full name.
                        string taskName = ((ConfigurationTaskAttribute)attribs[0]).TaskName;
                        if (string.IsNullOrEmpty(taskName))
                        {
                            // default to task Type name
                            taskName = type.FullName;
                        }
                        // Add task type only once (conncared assemblies could reference same assemblies).
                        if (!taskTypes.ContainsKey(taskName))
                        {
                            taskTypes.Add(taskName, type);
                        }
                    }
                }
            }
            // A type load exception occurs when a plugin assembly references an assembly which is not
            // loaded because it is not used by the enumerated plugin class. When enumerating such an
            // assembly's types GetTypes() throws a ReflectionTypeLoadException. It's safe to ignore this.
            catch (ReflectionTypeLoadException)
            { }
        }

        private void BackgroundWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result is read only when there is no error, because reading it after an error
            // throws.
            TaskQueueFinished?.Invoke(this,
                new QueueTaskCompletedEventArgs(currentTask, e.Error, e.Cancelled, UserState,
                    e.Error == null ? e.Result : null));
        }

        private void BackgroundWorker_DoWork(Object sender, DoWorkEventArgs e)
        {
            // Exceptions thrown here reach the handler through e.Error and are not rethrown on the
            // caller's thread.
            DoWork();
        }

        private void RetrieveTaskTypesFromConfiguration()
        {
            if (string.IsNullOrEmpty(taskConfigurationFile))
            {
                return;
            }
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace("def", "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration");
            const string xPath = "/def:IpPbxConfiguration/def:Task";
            XmlNodeList taskNodes = taskConfigurationDocument.SelectNodes(xPath, nsmgr);
            foreach (XmlNode taskNode in taskNodes)
            {
                AddTaskType(taskNode);
            }
        }

        private void AddTaskType(XmlNode taskNode)
        {
            string taskId = taskNode.Attributes["Id"].Value;
            string type = taskNode.Attributes["Type"].Value;
            try
            {
                // Type.GetType needs an assembly-qualified name unless the type is in this
                // assembly or mscorlib.
                var taskType = Type.GetType(type);
                if (taskType != null)
                {
                    // Types without the attribute, or whose Id is already registered, are skipped
                    // without a message.
                    if (taskType.GetCustomAttributes(typeof(ConfigurationTaskAttribute), false).Length != 0 &&
                            !taskTypes.ContainsKey(taskId))
                    {
                        taskTypes.Add(taskId, taskType);
                    }
                }
                else
                {
                    LogMessage(TraceEventType.Error, "Type not found {0}", type);
                    // An unresolved type aborts the load; only a missing assembly file is
                    // downgraded to a warning.
                    throw new TypeLoadException("Type " + type + " not found");
                }
            }
            catch (FileNotFoundException ex)
            {
                LogMessage(TraceEventType.Warning, "Could not load type \'{0}\':{1}", type, ex.ToString());
            }
        }

        private void PopulateTaskQueueFromConfiguration()
        {
            if (string.IsNullOrEmpty(taskConfigurationFile))
            {
                return;
            }

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace("def", "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration");
            const string xPath = "/def:IpPbxConfiguration/def:Task";
            XmlNodeList taskNodes = taskConfigurationDocument.SelectNodes(xPath, nsmgr);
            foreach (XmlNode taskNode in taskNodes)
            {
                string taskName = taskNode.Attributes["Id"].Value;
                // Task elements whose Id was not registered by AddTaskType are left out of the
                // queue silently.
                if (TaskNames.Contains(taskName))
                {
                    IConfigurationTask task = CreateTask(taskName);

                    // get NextTask attribute if available
                    var NextTaskAttribute = taskNode.Attributes["NextTask"];
                    if (NextTaskAttribute != null)
                    {
                        var nextTask = NextTaskAttribute.Value;
                        if (!string.IsNullOrEmpty(nextTask))
                        {
                            task.NextTask = nextTask;
                        }
                    }
                    var NextTaskWhenSkippedAttribute = taskNode.Attributes["NextTaskWhenSkipped"];
                    if (NextTaskWhenSkippedAttribute != null)
                    {
                        var nextTaskWhenSkipped = NextTaskWhenSkippedAttribute.Value;
                        if (!string.IsNullOrEmpty(nextTaskWhenSkipped))
                        {
                            task.NextTaskWhenSkipped = nextTaskWhenSkipped;
                        }
                    }
                    var EnabledAttribute = taskNode.Attributes["Enabled"];
                    if (EnabledAttribute != null)
                    {
                        // an unparsable value disables the task
                        task.Enabled = ParseTaskEnabledAttribute(EnabledAttribute, task.Name).GetValueOrDefault();
                    }
                    // start the parameter validation
                    task.OnLoad();
                    // finally insert parametrized task into queue
                    taskQueue.Enqueue(task);
                }
            }
        }

        private bool? ParseTaskEnabledAttribute(XmlAttribute taskEnabledAttribute, string taskName)
        {
            bool? retValue = null;
            try
            {
                //1st try parsing as a bool
                retValue = bool.Parse(taskEnabledAttribute.Value);
            }
            catch (FormatException)
            {
                LogMessage(TraceEventType.Warning, "Enabled attribute of task " + taskName + " is not of type boolean.");
            }

            //2nd try parsing as an int (for downward compatibility)
            if (retValue == null)
            {
                try
                {
                    // Only 1 counts as enabled; every other integer disables the task. An
                    // overflowing value throws OverflowException, which is not caught.
                    retValue = (int.Parse(taskEnabledAttribute.Value, CultureInfo.InvariantCulture) == 1);
                }
                catch (FormatException)
                {
                    LogMessage(TraceEventType.Warning, "Enabled attribute of task " + taskName + " is not of type integer.");
                }
            }
            
            return retValue;
        }

        private void LogMessage(TraceEventType eventType, string message)
        {
            // GetMethodName(1) names the caller of this overload, skipping the overload itself.
            LogMessage(GetMethodName(1), eventType, message, null);
        }

        private void LogMessage(TraceEventType eventType, string message, params Object[] arguments)
        {
            LogMessage(GetMethodName(1), eventType, message, arguments);
        }

        private void LogMessage(string methodName, TraceEventType eventType, string message, Object[] arguments)
        {
            if (MessageLogged != null)
            {
                LogMessageEventArgs logMsg = new LogMessageEventArgs();
                logMsg.TraceEventType = eventType;
                logMsg.MethodName = methodName;
                if (arguments != null)
                {
                    logMsg.Message = string.Format(CultureInfo.InvariantCulture, message, arguments);
                }
                else
                {
                    logMsg.Message = message;
                }
                MessageLogged(this, logMsg);
            }
        }

        private void LogMessage(TraceEventType eventType, Exception ex)
        {
            if (MessageLogged != null)
            {
                LogMessageEventArgs logMsg = new LogMessageEventArgs();
                logMsg.TraceEventType = eventType;
                logMsg.MethodName = string.Empty;
                logMsg.Message = ex.Message;
                logMsg.Exception = ex;
                MessageLogged(this, logMsg);
            }
        }

        private void ExecuteTask(IConfigurationTask task, ref int taskNumber)
        {
            try
            {
                bool taskSkipped = false;
                LogMessage(TraceEventType.Verbose, "Run queued task: {0}", task.Name);
                // CanExecute decides whether the task runs or is skipped. A skipped task follows
                // NextTaskWhenSkipped instead of NextTask.
                if (task.CanExecute())
                {
                    // validate task parameters
                    if (!task.ValidateParameter())
                    {
                        // Thrown inside the try so the catch logs it against the current task
                        // before rethrowing.
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                            "Task {0} parameter validation failed. Abort", task.Name));
                    }
                    LogMessage(TraceEventType.Verbose, "Task is runnable. Run it.");
                    // start the task
                    task.Run(UserState);
                    LogMessage(TraceEventType.Verbose, "Task completed.");
                    nextTaskToExecute = task.NextTask;
                }
                else
                {
                    taskSkipped = true;
                    nextTaskToExecute = task.NextTaskWhenSkipped;
                }
                // calculate progress percentage here ...
                ReportProgress(task, taskNumber++ * 100 / TaskQueue.Count, UserState, taskSkipped);
                // Logged after every task, not once at the end of the queue.
                LogMessage(TraceEventType.Information, "Finished running tasks.");
            }
            catch (Exception ex)
            {
                // The catch reads currentTask, which DoWork sets before calling here.
                if (!string.IsNullOrEmpty(currentTask.Name))
                {
                    LogMessage(TraceEventType.Error, "Exception in Task '{0}'", currentTask.Name);
                }
                LogMessage(TraceEventType.Error, ex);
                // pass it to the caller 
                throw;
            }
        }

        private bool ValidateTask(IConfigurationTask task, ref int taskNumber)
        {
            bool retValue = false;
            try
            {
                bool taskSkipped = false;
                LogMessage(TraceEventType.Verbose, "Validate queued task: {0}", task.Name);
                // Uses Enabled, not CanExecute, so condition evaluators are not consulted during
                // validation.
                if (task.Enabled)
                {
                    // validate task parameters
                    if (!task.ValidateParameter())
                    {
                        string msg = string.Format(CultureInfo.InvariantCulture, @"Task {0} parameter validation failed.",
                            task.Name);
                        LogMessage(TraceEventType.Information, msg);
                    }
                    else
                    {
                        retValue = true;
                    }
                }
                else
                {
                    taskSkipped = true;
                    retValue = true;
                    LogMessage(TraceEventType.Verbose, "Task '{0}' not enabled, skip validation.", task.Name);
                }
                // calculate progress percentage here ...
                ReportProgress(task, taskNumber++ * 100 / TaskQueue.Count, UserState, taskSkipped);
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed so validation goes on to the next task; the task counts
                // as failed.
                LogMessage(TraceEventType.Error, "Error validating task '{0}' parameter:{1}",
                    task.Name, ex.ToString());
                if (ex.InnerException != null)
                {
                    LogMessage(TraceEventType.Error, ex.InnerException.ToString());
                }
            }
            return retValue;
        }
        #endregion //Helper methods        
    }

    
}
