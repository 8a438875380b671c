// Stand-in for the CDS shared library's web service exception: wraps what a service call threw.
using System;
using SWConfigDataSharedLib.Tracing;

namespace SWConfigDataSharedLib.Exceptions
{
    public class SSoapException : SBaseException
    {
        public SSoapException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Traces the exception of a service call and returns it as an SBaseException.
        /// </summary>
        public static SBaseException getException(Exception exception, STraceInfo trace)
        {
            trace.TraceException(exception, true);
            return exception as SBaseException ?? new SSoapException(exception.Message, exception);
        }
    }
}
