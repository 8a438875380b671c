/*
 * Marks a class as a loadable task; an empty TaskName falls back to its full type name.
 */
using System;

namespace IpPbxConfigurationEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ConfigurationTaskAttribute : Attribute
    {
        public string TaskName { get; set; }
    }
}
