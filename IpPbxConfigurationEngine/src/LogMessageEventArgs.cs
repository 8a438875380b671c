using System;
using System.Diagnostics;

namespace IpPbxConfigurationEngine
{
    /// <summary>
    /// Supports <see cref="ConfigurationEngine.MessageLogged"/> event.
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        public string Message { get; set; }

        /// <summary>
        /// Set only for exception log entries; null otherwise.
        /// </summary>
        public Exception Exception { get; set; }

        public TraceEventType TraceEventType { get; set; }

        /// <summary>
        /// The calling method. This value is optional and is <c>null</c> when not set.
        /// </summary>
        public string MethodName { get; set; }
    }
}
