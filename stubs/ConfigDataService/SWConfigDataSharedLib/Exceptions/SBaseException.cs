// Stand-in for the CDS shared library's base exception: what the stand-in throws when a call
// cannot be served from its store.
using System;
using SWConfigDataSharedLib.Globalization;

namespace SWConfigDataSharedLib.Exceptions
{
    public class SBaseException : Exception
    {
        public SBaseException()
        {
        }

        public SBaseException(string message) : base(message)
        {
        }

        public SBaseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SBaseException(SMessageResources resource, string detail) : base(SResourceManager.Localize(resource) + ": " + detail)
        {
        }

        /// <summary>
        /// The message followed by the messages of the inner exceptions.
        /// </summary>
        public string MessageSummary
        {
            get
            {
                var summary = this.Message;
                for (var inner = this.InnerException; inner != null; inner = inner.InnerException)
                {
                    summary += " -> " + inner.Message;
                }
                return summary;
            }
        }
    }
}
