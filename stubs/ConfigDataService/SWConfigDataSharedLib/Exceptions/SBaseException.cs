// Stand-in for the CDS shared library's base exception: what the stand-in throws when a call
// cannot be served from its store.
using System;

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
    }
}
