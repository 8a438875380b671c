using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Xml.Schema;

namespace IpPbxConfigurationEngine
{
    /// <summary>
    /// Abstrakte Basisklasse für alle Konfigurationstasks.
    /// Kapselt den grundlegenden Workflow zur Ausführung (Laden in den
    /// Konfigurationsengine, Parameterübergabe, Ausführung) sowie die
    /// Rückmeldung der Ergebnisse.
    /// </summary>
    /// <remarks>
    /// Die Konfigurationstasks werden vom IpPbxConfigurationEngine gesteuert.
    /// </remarks>  
    /// <seealso cref="T:IpPbxConfigurationEngine.IConfigurationTask" />
    /// <seealso cref="T:System.IDisposable" />
    public abstract class BaseConfigurationTask : IConfigurationTask, IDisposable
    {
        /// <summary>
        /// The namespace of the configuration file.
        /// </summary>
        private const string Uri = "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration";

        /// <summary>
        /// Gets or sets a value indicating whether this task is enabled
        /// and should run within the build process.
        /// </summary>
        public bool Enabled { get; set; } = true;

        #region attributes
        /// <summary>
        /// Holds the task parameters for the configuration task.
        /// Uses StringComparer.InvariantCultureIgnoreCase to ensure case-insensitive lookups.
        /// </summary>
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>(
            StringComparer.Create(CultureInfo.InvariantCulture, ignoreCase: true));
        #endregion

        #region properties
        /// <summary>
        /// Gets the task parameters for the configuration task.
        /// These are populated using the <see cref="M:IConfigurationTask.PopulateParameterCollection(IXPathNavigable)" /> method.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        [SuppressMessage("Sonar.CodeSmell", "S2365:Properties should not make collection or array copies", Justification = "Shallow copy of dictionary.")]
        public IDictionary<string, object> Parameters => parameters;
        #endregion

        #region setup/teardown methods
        /// <summary>
        /// Gets or sets the name for this task.
        /// </summary>
        private string taskName;

        /// <summary>
        /// Gets or sets the name for this task.
        /// </summary>
        /// <value>
        /// The name of this task.
        /// </value>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(taskName))
                {
                    // An empty or null name falls back to the full type name, so assigning an
                    // empty string restores the default instead of leaving the task unnamed.
                    taskName = GetType().FullName;
                }

                return taskName;
            }

            set => taskName = value;
        }

        /// <summary>
        /// Holds a week reference to the engine.
        /// </summary>
        /// <remarks>
        /// Using a weak reference only to allow the engine to be freed. This
        /// might not be necessary when we support only one engine.
        /// </remarks>
        private WeakReference engine;

        /// <summary>
        /// Gets or sets the logging engine instance.
        /// </summary>
        /// <remarks>
        /// The engine gets a reference to itself when creating instances.
        /// </remarks>
        /// <value>
        /// The engine instance.
        /// </value>
        public IConfigurationEngine Engine
        {
            // The reference is weak, so this returns null once the engine has been collected or
            // after Dispose; callers must allow for a null engine.
            get => engine.Target as IConfigurationEngine;

            // Assigning null still creates a WeakReference, whose Target is then null, so the
            // getter returns null rather than failing.
            set => engine = new WeakReference(value);
        }


        /// <summary>
        /// Gets or sets the ID of next task. This string refers to the Name attribute
        /// of the XML tag 'Task'.
        /// </summary>
        /// <value>
        /// The name of the next task.
        /// </value>
        public string NextTask { get; set; }

        /// <summary>
        /// Gets or sets the id of next task when skipping the current task.
        /// This string refers to the Name attribute of the XML tag 'Task'.
        /// </summary>
        /// <value>
        /// The name of the next task when skipping the current task.
        /// </value>
        public string NextTaskWhenSkipped { get; set; }

        /// <summary>
        /// Called when the task has been loaded.
        /// </summary>
        public abstract void OnLoad();

        /// <summary>
        /// Validates the parameters of this task.
        /// </summary>
        /// <returns><c>true</c> if the parameters are valid.</returns>
        public abstract bool ValidateParameter();

        /// <inheritdoc />
        public virtual bool CanExecute()
        {
            if (!Enabled)
            {
                return false;
            }

            // A task with no Conditions section has no evaluator and always runs while it is
            // enabled.
            return ConditionEvaluator == null || ConditionEvaluator.Evaluate();
        }
        #endregion

        #region task execution methods
        /// <summary>
        /// Does the actual work of the task.
        /// </summary>
        protected abstract void DoWork();

        /// <summary>
        /// Does this task's work.
        /// </summary>
        /// <param name="userStateValue">The user's parameter for this task.</param>
        public void Run(object userStateValue)
        {
            UserState = userStateValue;
            // This runs DoWork on the caller's thread and raises no TaskFinished event; only
            // RunAsync reports completion through that event.
            DoWork();
        }

        /// <summary>
        /// Does this task's work.
        /// </summary>
        public void Run() => Run(null);

        /// <summary>
        /// Starts execution of a background thread.
        /// </summary>
        public void RunAsync() => RunAsync(null);

        /// <summary>
        /// Starts execution of a background thread.
        /// </summary>
        public void RunAsync(object userStateValue)
        {
            UserState = userStateValue;
            // Each call creates a new worker and replaces the field, so only the latest worker is
            // disposed by Dispose.
            backgroundWorker = new BackgroundWorker();

            // what to do in the background thread
            backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            // RunWorkerCompleted runs in the main thread.
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            // The state is passed as the worker argument, but the DoWork handler ignores it and
            // reads UserState, so UserState must be set before this call.
            backgroundWorker.RunWorkerAsync(userStateValue);
        }
        #endregion

        #region default implementations

        /// <summary>
        /// Collect the defined parameters from the XML Tree and put them to the Parameters dictionary.
        /// This method takes all XML elements that look like this:
        /// <code>
        /// &lt;Task Name="conf.importvoicemailfiles" Class="IpPbxConfigurationEngine._PlugIns..."&gt;
        ///    &lt;Parameter Name="SourceFolder" Type="string"&gt;..\Audiofiles-source\Resources\German&lt;/Parameter&gt;
        ///    &lt;Parameter Name="ConfigurationKeyCode" Type="string"&gt;KEY_CODE_PLACEHOLDER&lt;/Parameter&gt;
        /// &lt;/Task&gt;
        /// </code>
        /// </summary>
        /// <param name="configurationElement"></param>
        public virtual void PopulateParameterCollection(IXPathNavigable configurationElement)
        {
            if (configurationElement == null) throw new ArgumentNullException(nameof(configurationElement));

            var nsmgr = new XmlNamespaceManager(new NameTable());
            { nsmgr.AddNamespace("def", Uri); }
            const string xPathParameters = "def:Parameter";
            // find all parameters
            foreach (XPathNavigator node in configurationElement.CreateNavigator().Select(xPathParameters, nsmgr))
            {
                // The default namespace of a new XmlNamespaceManager is the empty string, so this
                // reads the unqualified Name attribute; a missing attribute gives an empty key.
                var paramName = node.GetAttribute("Name", nsmgr.DefaultNamespace);
                // Values are always stored as strings here; IsParameterBoolean later replaces some
                // of them with bool values.
                var paramValue = node.Value;
                // Keys compare case-insensitively, so "SourceFolder" and "sourcefolder" are one
                // entry and the later element wins.
                if (!Parameters.ContainsKey(paramName))
                {
                    Parameters.Add(paramName, paramValue);
                }
                else
                {
                    Parameters[paramName] = paramValue;
                }
            }
        }

        #endregion

        #region conditional tasks

        /// <summary>
        /// Loads the task conditions from the configuration file.
        /// <code>
        /// &lt;Task Name="conf.sendcontactsdata" Class="IpPbxConfigurationEngine._PlugIns.SendContactsDataTask"&gt;
        ///   &lt;Conditions Type="IpPbxConfigurationEngine.TaskConditionEvaluator"&gt;
        ///     &lt;Condition1 Name="Cond1"&gt;ProductCategory == 'Contact Center'&lt;/Condition1&gt;
        ///     &lt;Condition2 Name="Cond2"&gt;ExtendedTapiMode == 'False'&lt;/Condition2&gt;
        ///     &lt;EvalExpression&gt;Cond1 AND Cond2&lt;/EvalExpression&gt;
        ///   &lt;/Conditions&gt;
        /// &lt;/Task&gt;
        /// </code>
        /// </summary>
        /// <param name="configurationElement"></param>
        /// <exception cref="ArgumentNullException">configurationElement</exception>
        /// <exception cref="TypeLoadException"></exception>
        public void LoadConditionEvaluator(IXPathNavigable configurationElement)
        {
            if (configurationElement == null) throw new ArgumentNullException(nameof(configurationElement));

            var nsmgr = new XmlNamespaceManager(new NameTable());
            { nsmgr.AddNamespace("def", Uri); }
            const string xPathConditions = "def:Conditions";
            // find the conditions section
            var section = configurationElement.CreateNavigator().SelectSingleNode(xPathConditions, nsmgr);
            if (section == null)
            {
                // no conditions defined
                return;
            }

            // Type.GetType needs an assembly-qualified name unless the type lives in the calling
            // assembly or mscorlib.
            var typeName = section.GetAttribute("Type", string.Empty);
            try
            {
                Type t = Type.GetType(typeName);
                if (t != null)
                {
                    // The cast throws InvalidCastException when the type does not implement
                    // ITaskConditionEvaluator.
                    ConditionEvaluator = (ITaskConditionEvaluator)Activator.CreateInstance(t);
                    // The engine is handed over before LoadConditions, so the evaluator can use it
                    // while it reads its conditions.
                    ConditionEvaluator.Engine = Engine;
                    ConditionEvaluator.LoadConditions(configurationElement);
                }
                else
                {
                    LogMessage(TraceEventType.Error, "Type not found {0}", typeName);
                    throw new TypeLoadException("Type " + typeName + " not found");
                }
            }
            catch (FileNotFoundException fnfex)
            {
                LogMessage(TraceEventType.Warning, "Could not load type '{0}':{1}", typeName, fnfex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Gets or sets the evaluator for conditions in configuration file.
        /// </summary>
        /// <value>
        /// The condition evaluator.
        /// </value>
        public ITaskConditionEvaluator ConditionEvaluator { get; set; }
        #endregion

        #region asynchronous execution methods
        /// <summary>
        /// The task completed method delegate. 
        /// </summary>
        public event EventHandler<ConfigurationTaskCompletedEventArgs> TaskFinished;

        /// <summary>
        /// The task progress changed method delegate
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> TaskProgressChanged;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Nothing is left to finalize once managed state has been released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds a reference to the backgroundworker instance.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Called once per RunAsync, so that task knows its work is done.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="RunWorkerCompletedEventArgs"/>
        /// instance containing the event data.
        /// </param>
        [SuppressMessage("Sonar.CodeSmell", "S3220:Invocation of event should pass \"this\" as the 'sender' argument", Justification = "Callback passes empty string.")]
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = TaskFinished;
            if (handler != null)
            {
                object result = null;
                // RunWorkerCompletedEventArgs.Result throws when Error is set, so it is read only
                // on success. DoWork never sets a result, so this is null in practice.
                if (e.Error == null)
                {
                    result = e.Result;
                }

                handler(
                    this, new ConfigurationTaskCompletedEventArgs(e.Error, e.Cancelled, UserState, result));
            }
        }

        /// <summary>
        /// Does the task's work in the background thread.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="DoWorkEventArgs"/>
        /// instance containing the event data.
        /// </param>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e) => DoWork();
        #endregion

        #region helper methods

        /// <summary>
        /// Dispose implementation method.
        /// </summary>
        /// <param name="disposing">if set to
        /// <c>true</c> [disposing].
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Free other state (managed objects).
                backgroundWorker?.Dispose();

                // Break the link between the engine and this instance, so that
                // the garbage collection thread will be able to free resources.
                Engine = null;
            }

            disposed = true;
        }

        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// A simple helper method to get the name of the executing method.
        /// </summary>
        /// <param name="skipFrames">how many frames in the callstack to skip.</param>
        /// <returns>
        /// The name of the method
        /// </returns>
        protected static string GetMethodName(int skipFrames)
        {
            var stackTrace = new StackTrace(fNeedFileInfo: true);
            var frameNumber = skipFrames;
            // The guard keeps the increment from overflowing. The extra frame skips GetMethodName
            // itself: LogMessage passes 1, which gives frame 2, the method that called LogMessage.
            if (frameNumber < int.MaxValue)
            {
                frameNumber++;
            }

            StackFrame stackFrame = stackTrace.GetFrame(frameNumber);
            var stringBuilder = new StringBuilder();
            MethodBase methodBase = stackFrame.GetMethod();
            // ReflectedType gives the class the method was looked up through, so the logged name
            // is qualified with its namespace.
            stringBuilder.Append(methodBase.ReflectedType.FullName);
            stringBuilder.Append(".");
            stringBuilder.Append(methodBase.Name);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Logs the status message to all listening registered listeners.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="message">The message.</param>
        protected void LogMessage(TraceEventType eventType, string message)
        {
            // Without an engine, the message is dropped silently.
            Engine?.LogTaskMessage(
                this,
                GetMethodName(1),
                eventType,
                message);
        }

        /// <summary>
        /// Logs the status message to all listening registered listeners.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="message">The message.</param>
        protected void LogMessage(TraceEventType eventType, string message, params object[] arguments)
        {
            // The message is a composite format string, so any literal braces in it must be
            // doubled, or string.Format throws FormatException.
            string messageText = string.Format(CultureInfo.InvariantCulture, message, arguments);
            Engine?.LogTaskMessage(
                this,
                GetMethodName(1),
                eventType,
                messageText);
        }

        /// <summary>
        /// Logs the status message to all listening registered listeners.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        protected void LogException(TraceEventType eventType, Exception exception, string message)
        {
            Engine?.LogTaskException(
                this,
                GetMethodName(1),
                eventType,
                exception,
                message);
        }

        /// <summary>
        /// Logs the status message to all listening registered listeners.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="exception">The  exception.</param>
        /// <param name="message">The message.</param>
        protected void LogException(TraceEventType eventType, Exception exception, string message, params object[] arguments)
        {
            string messageText = string.Format(CultureInfo.InvariantCulture, message, arguments);
            Engine?.LogTaskException(
                this,
                GetMethodName(1),
                eventType,
                exception,
                messageText);
        }

        /// <summary>
        /// Gets or sets the user state.
        /// This is used within the ProgressChanged event and to register a background thread method result.
        /// </summary>
        /// <value>
        /// The user state.
        /// </value>
        protected object UserState { get; set; }

        /// <summary>
        /// Reports a status to the main thread. Eventenhandler is invoked within the main thread.
        /// </summary>
        /// <param name="percentProgress">The percent progress.</param>
        protected void ReportProgress(int percentProgress) => TaskProgressChanged?.Invoke(
            this,
            new ProgressChangedEventArgs(percentProgress, UserState));
        #endregion

        #region parameter checking
        /// <summary>
        /// Checks if the parameter parameterName is present within the task configuration.
        /// </summary>
        /// <param name="parameterName">Has to be one of the SupportedParameters otherwise it throws an (user) error</param>
        /// <returns></returns>
        protected bool IsParameterPresent(string parameterName) => IsParameterPresent(parameterName, noLogging: false);

        /// <summary>
        /// Checks if the parameter parameterName is present within the task configuration.
        /// </summary>
        /// <param name="parameterName">Has to be one of the SupportedParameters otherwise it throws an (user) error</param>
        /// <param name="noLogging">if set to <c>true</c> disables log of missing parameter.</param>
        /// <returns></returns>
        protected bool IsParameterPresent(string parameterName, bool noLogging)
        {
            if (Parameters.ContainsKey(parameterName))
            {
                return true;
            }

            if (!noLogging)
            {
                // A missing parameter is logged as an Error, because callers use this check during
                // validation.
                LogMessage(TraceEventType.Error, "Parameter '{0}' is missing", parameterName);
            }

            return false;
        }

        /// <summary>
        /// Checks the parameter parameterName is not null and not empty.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public bool IsParameterNonEmptyString(string parameterName)
            => IsParameterNonEmptyString(parameterName, noLogging:false);

        /// <summary>
        /// Checks the parameter parameterName is not null and not empty.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="noLogging">if set to <c>true</c> disables log of missing parameter.</param>
        /// <returns></returns>
        public bool IsParameterNonEmptyString(string parameterName, bool noLogging)
        {
            if (!Parameters.ContainsKey(parameterName))
            {
                if (!noLogging)
                {
                    LogMessage(TraceEventType.Error, "Parameter '{0}' is missing", parameterName);
                }
                return false;
            }

            // A value that is not a string, such as a bool stored by IsParameterBoolean, counts as
            // empty here.
            var actualValue = Parameters[parameterName] as string;
            if (!noLogging)
            {
                // This is logged at Verbose even when the result is false, so an empty value
                // produces no Error entry.
                LogMessage(TraceEventType.Verbose, $"Parameter '{parameterName}' null/empty {string.IsNullOrEmpty(actualValue)} ");
            }
            return !string.IsNullOrEmpty(actualValue);
        }

        /// <summary>
        /// Checks whether the value passed in is a valid value for the parameter.
        /// </summary>
        /// <remarks>
        /// For some parameters the check only checks numeric values even though
        /// they are supposed to be strings from the IsParameterNonEmptyString call.
        /// </remarks>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        protected bool IsParameterNumeric(string parameterName)
            => IsParameterNumeric(parameterName, int.MinValue, int.MaxValue, noLogging: false);

        /// <summary>
        /// Checks whether the value passed in is a valid value for the parameter.
        /// </summary>
        /// <remarks>
        /// For some parameters the check only checks numeric values even though
        /// they are supposed to be strings from the IsParameterNonEmptyString call.
        /// </remarks>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        protected bool IsParameterNumeric(string parameterName, bool noLogging)
            => IsParameterNumeric(parameterName, int.MinValue, int.MaxValue, noLogging);

        /// <summary>
        /// Checks whether the value passed in is a valid value for the parameter.
        /// </summary>
        /// <remarks>
        /// For some parameters the check only checks numeric values even though
        /// they are supposed to be strings from the IsParameterNonEmptyString call.
        /// </remarks>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns></returns>
        protected bool IsParameterNumeric(string parameterName, int minValue, int maxValue)
            => IsParameterNumeric(parameterName, minValue, maxValue, noLogging: false);

        /// <summary>
        /// Checks whether the value passed in is a valid value for the parameter.
        /// </summary>
        /// <remarks>
        /// For some parameters the check only checks numeric values even though
        /// they are supposed to be strings from the IsParameterNonEmptyString call.
        /// </remarks>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="noLogging">if set to <c>true</c> disables log of missing parameter.</param>
        /// <returns></returns>
        protected bool IsParameterNumeric(string parameterName, int minValue, int maxValue, bool noLogging)
        {
            if (!IsParameterPresent(parameterName, noLogging))
            {
                return false;
            }
            // The direct cast requires the stored value to be a string; a value already converted
            // to bool throws InvalidCastException.
            string actualValue = (string)Parameters[parameterName];
            // int.TryParse uses the current culture and rejects fractions and out-of-range input,
            // so "1.5" and "3000000000" both fail as not numeric.
            if (!int.TryParse(actualValue, out var result))
            {
                if (!noLogging)
                {
                    LogMessage(
                      TraceEventType.Error,
                      "Parameter '{0}', value {1} is not numeric.",
                      parameterName,
                      actualValue);
                }
                return false;
            }

            // Both bounds are inclusive: with min 1 and max 10, "10" passes and "11" is logged as
            // out of range.
            if ((result >= minValue) && (result <= maxValue))
            {
                return true;
            }

            if (!noLogging)
            {
                LogMessage(
                  TraceEventType.Error,
                  "Parameter '{0}', value {1} is not in the allowed range [{2}..{3}].",
                  parameterName,
                  actualValue,
                  minValue,
                  maxValue);
            }
            return false;
        }

        /// <summary>
        /// Checks whether the value passed in is a valid boolean for the parameter.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        protected bool IsParameterBoolean(string parameterName)
            => IsParameterBoolean(parameterName, noLogging: false);

        /// <summary>
        /// Checks whether the value passed in is a valid boolean for the parameter.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="noLogging">if set to <c>true</c> disables log of missing parameter.</param>
        /// <returns></returns>
        protected bool IsParameterBoolean(string parameterName, bool noLogging)
        {
            if (!IsParameterPresent(parameterName, noLogging))
            {
                return false;
            }

            string actualValue;

            // A value that has already been converted passes again, so repeated validation is
            // harmless.
            if (Parameters[parameterName] is bool)
            {
                return true;
            }
            else
            {
                actualValue = (string)Parameters[parameterName];
                // Matching ignores case but not surrounding whitespace, so " true" is rejected.
                switch (actualValue.ToUpperInvariant())
                {
                    case "TRUE":
                        // On success the string is replaced in place by a bool, so later code can
                        // cast the parameter to bool directly.
                        Parameters[parameterName] = true;
                        break;

                    case "FALSE":
                        Parameters[parameterName] = false;
                        break;

                    case "1":
                        Parameters[parameterName] = true;
                        break;

                    case "0":
                        Parameters[parameterName] = false;
                        break;

                    case "YES":
                        Parameters[parameterName] = true;
                        break;

                    case "NO":
                        Parameters[parameterName] = false;
                        break;

                    default:
                        if (!noLogging)
                        {
                            LogMessage(
                                TraceEventType.Error,
                                "Parameter '{0}', value {1} is not a boolean value. Use 'true', 'false', '1', '0', 'yes' or 'no'.",
                                parameterName,
                                actualValue);
                        }
                        return false;
                }
            }

            return true;
        }
        #endregion parameter checking

        #region debuig support
        /// <summary>
        /// Dumps the parameters to the log.
        /// </summary>
        protected void DumpParameters()
        {
            foreach (var param in Parameters)
            {
                // Bool values are written as they are, because they carry nothing to mask.
                if (param.Value is bool boolVal)
                {
                    LogMessage(TraceEventType.Information, "{0}: {1}", param.Key, boolVal);
                }
                else if (param.Value.GetType() == typeof(List<string>))
                {
                    // A list is logged as a header line followed by one line per item.
                    LogMessage(TraceEventType.Information, "{0}: ", param.Key);
                    foreach (var i in (List<string>)param.Value)
                    {
                        // Each item is masked separately, using the parameter key to decide
                        // whether it holds a password.
                        var value = ConfigurationEngine.IdentifyAndObfuscatePasswordString(param.Key, i);
                        LogMessage(TraceEventType.Information, " item {0}", value);
                    }
                }
                else
                {
                    // Values that are neither bool nor string reach the masking call as null.
                    var value = ConfigurationEngine.IdentifyAndObfuscatePasswordString(param.Key, param.Value as string);
                    LogMessage(TraceEventType.Information, "{0}: {1}", param.Key, value);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// EventArgument for the task completed event. Detailed definition is
    /// <see cref="T:System.ComponentModel.AsyncCompletedEventArgs">here.</see>.
    /// </summary>
    public class ConfigurationTaskCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object result;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ConfigurationTaskCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="error">
        /// The error that occurred during an asynchronous operation.
        /// </param>
        /// <param name="canceled">
        /// Indicates whether an asynchronous operation has been canceled.
        /// </param>
        /// <param name="userState">
        /// The user-supplied state object.
        /// </param>
        /// <param name="result">
        /// The task method's result.
        /// </param>
        public ConfigurationTaskCompletedEventArgs(Exception error, bool canceled, object userState, object result)
            : base(error, canceled, userState)
        {
            // The result is kept only for the completed event; it is null whenever the worker
            // reported an error.
            this.result = result;
        }

        /// <summary>
        /// Gets the result of the executed task if there is one.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public object Result
        {
            get { return result; }
        }
    }
}
