// Stand-in for RJH.CommandLineHelper: one switch of the target object, as the parser knows it.
using System.Reflection;

namespace RJH.CommandLineHelper
{
    /// <summary>
    /// A switch found on the target object, with whether the last parse met it.
    /// </summary>
    public class SwitchInfo
    {
        internal SwitchInfo(CommandLineSwitchAttribute attribute, PropertyInfo property)
        {
            this.Name = attribute.Name;
            this.Description = attribute.Description;
            this.Attribute = attribute.Attribute;
            this.Property = property;
        }

        public string Name { get; }

        public string Description { get; }

        public SwitchAttribute Attribute { get; }

        /// <summary>
        /// True when the last <see cref="Parser.Parse"/> met this switch on the command line.
        /// </summary>
        public bool IsSet { get; internal set; }

        internal PropertyInfo Property { get; }
    }
}
