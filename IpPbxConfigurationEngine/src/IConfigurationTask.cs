using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;
namespace IpPbxConfigurationEngine
{
    /// <summary>
    /// ConfigurationTask object which can be queued and run by a <see cref="IConfigurationEngine"/>.
    /// IConfigurationTask's are created by <see cref="IConfigurationEngine.CreateTask"/> method or by
    /// specifying the configuration task to queue tasks by calling <see cref="IConfigurationEngine.LoadTaskConfiguration"/>
    /// with queueTasks set to <c>true</c>.
    /// </summary>
    public interface IConfigurationTask : IDisposable
    {
        /// <summary>
        /// Holds global parameters first, then config file values, then command line overrides.
        /// </summary>
        IDictionary<string, object> Parameters { get; }

        /// <summary>
        /// Set by the engine to the configured Id or attribute name, which queue jumps and lookup
        /// match against.
        /// </summary>
        string Name { get; set; }

        IConfigurationEngine Engine { get; set; }

        /// <summary>
        /// Name of the task to jump to after this one runs; null or empty means simply continue.
        /// </summary>
        string NextTask { get; set; }

        /// <summary>
        /// Jump target used when CanExecute returns false.
        /// </summary>
        string NextTaskWhenSkipped { get; set; }

        /// <summary>
        /// An unparsable Enabled attribute sets this to false. Validation skips disabled tasks.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Loaded from the task's XML element through LoadConditionEvaluator.
        /// </summary>
        ITaskConditionEvaluator ConditionEvaluator { get; set; }

        /// <summary>
        /// Occurs when the background operation has completed, has been canceled, or has raised an exception.
        /// </summary>
        event EventHandler<ConfigurationTaskCompletedEventArgs> TaskFinished;

        /// <summary>
        /// Occurs when System.ComponentModel.BackgroundWorker.ReportProgress is called.
        /// </summary>
        event EventHandler<ProgressChangedEventArgs> TaskProgressChanged;

        /// <summary>
        /// Executes the task synchronously.
        /// </summary>
        /// <param name="userStateValue">Free parameter, which is passed to the events.</param>
        void Run(object userStateValue);

        /// <summary>
        /// Executes the task asynchronously 
        /// </summary>
        /// <param name="userStateValue">Free parameter, which is passed to the events.</param>
        void RunAsync(object userStateValue);

        /// <summary>
        /// Executes the task asynchronously
        /// </summary>
        void RunAsync();

        /// <summary>
        /// Executes the task synchronously
        /// </summary>
        void Run();

        /// <summary>
        /// False makes the engine skip the task, report it as not executed and follow
        /// NextTaskWhenSkipped.
        /// </summary>
        bool CanExecute();

        /// <summary>
        /// When parameters are populated, and conditionevaluator are set this method is called. It allows to make some
        /// earlier validation than first <see cref="ValidateParameter"/> is called. It doesn't return anything, because
        /// any validations should be done in both methods. Implement the 'OnLoad'method use case specific searches for
        /// instance to append Suffix to reaching extension owner names.
        /// </summary>
        void OnLoad();

        /// <summary>
        /// Returning false during a run aborts the queue with an ArgumentException.
        /// </summary>
        bool ValidateParameter();

        /// <summary>
        /// The element may be null when no Task element matches the name.
        /// </summary>
        void PopulateParameterCollection(IXPathNavigable configurationElement);

        /// <summary>
        /// Called after the parameters are populated and command line overrides are applied.
        /// </summary>
        void LoadConditionEvaluator(IXPathNavigable configurationElement);
    }
}
