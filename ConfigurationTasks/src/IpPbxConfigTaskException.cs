using System;

namespace ConfigurationTasks
{
    /// <summary>
    /// A configuration task that cannot go on.
    /// </summary>
    public class IpPbxConfigTaskException : Exception
    {
        public IpPbxConfigTaskException(string message) : base(message)
        {
        }
    }
}
