// Stand-in for RJH.CommandLineHelper: the attribute that marks a property as a command-line switch.
using System;

namespace RJH.CommandLineHelper
{
    /// <summary>
    /// What a switch asks of the caller: administrator rights or none, or only modifying another switch.
    /// </summary>
    public enum SwitchAttribute
    {
        ElevationNotRequired,
        ElevationRequired,
        Additional
    }

    /// <summary>
    /// Marks a public property as the switch <c>/name</c>. The name is a regular expression matched
    /// against the whole switch (case-insensitive), so "\\?" stands for "/?". The description is the
    /// help text, switch and explanation separated by a tab.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class CommandLineSwitchAttribute : Attribute
    {
        public CommandLineSwitchAttribute(string name, string description)
            : this(name, description, SwitchAttribute.ElevationNotRequired)
        {
        }

        public CommandLineSwitchAttribute(string name, string description, SwitchAttribute attribute)
        {
            this.Name = name;
            this.Description = description;
            this.Attribute = attribute;
        }

        public string Name { get; }

        public string Description { get; }

        public SwitchAttribute Attribute { get; }
    }
}
