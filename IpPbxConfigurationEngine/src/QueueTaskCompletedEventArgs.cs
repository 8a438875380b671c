/*
 * Reports the end of a queue run with the last task handled, plus the error, cancel flag and user
 * state held by AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;

namespace IpPbxConfigurationEngine
{
    public class QueueTaskCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly IConfigurationTask lastTask;
        private readonly Object result;

        #region Constructor
        public QueueTaskCompletedEventArgs(IConfigurationTask lastTask, Exception error, Boolean canceled,
            Object userStateValue, Object result)
            : base(error, canceled, userStateValue)
        {
            this.result = result;
            this.lastTask = lastTask;
        }
        #endregion //Constructor

        #region Properties
        /// <summary>
        /// Null whenever an error is set; the synchronous RunQueue path always passes null.
        /// </summary>
        public Object Result
        {
            get { return result; }
        }

        public IConfigurationTask LastTask
        {
            get { return lastTask; }
        }
        #endregion //Properties
    }
}
