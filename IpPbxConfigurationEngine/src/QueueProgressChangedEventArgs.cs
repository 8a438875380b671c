/*
 * Carries one step of queue progress: the task just handled, the percentage of the queue done so
 * far and whether the task ran.
 */
using System.ComponentModel;

namespace IpPbxConfigurationEngine 
{
    public class QueueProgressChangedEventArgs : ProgressChangedEventArgs 
	{
        #region Constructor
        public QueueProgressChangedEventArgs(IConfigurationTask task, int progressPercentage,
            object userState, bool taskExecuted) : base(progressPercentage, userState)
        {
            Task = task;
            TaskExecuted = taskExecuted;
        }
        #endregion //Constructor

        #region Properties
        public IConfigurationTask Task { get; set; }

        /// <summary>
        /// False when the task was skipped instead of run or validated.
        /// </summary>
        public bool TaskExecuted { get; set; }
        #endregion //Properties
    }
}
