// Stand-in for the CDS shared library's exception kinds that the callers here throw or catch.
using System;

namespace SWConfigDataSharedLib.Exceptions
{
    public class SArgumentException : SBaseException
    {
        public SArgumentException(string message) : base(message)
        {
        }
    }

    public class SSystemException : SBaseException
    {
        public SSystemException(string message) : base(message)
        {
        }
    }

    public class SConfigException : SBaseException
    {
        public SConfigException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A configuration data store operation that failed.
    /// </summary>
    public class SConfigDataException : SBaseException
    {
        public SConfigDataException(string message) : base(message)
        {
        }
    }
}
