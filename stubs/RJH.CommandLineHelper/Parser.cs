// Stand-in for RJH.CommandLineHelper: the parser that fills the [CommandLineSwitch] properties of a
// target object from the command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RJH.CommandLineHelper
{
    /// <summary>
    /// Parses <c>/name value</c> for a string property and a bare <c>/name</c> for a bool property.
    /// The value is the next argument as it stands, so it may itself begin with '/' (a path).
    /// </summary>
    public class Parser
    {
        private readonly string[] arguments;
        private readonly object target;

        public Parser(string[] arguments, object target)
        {
            this.arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.Switches = target.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Select(property => new { property, attribute = property.GetCustomAttribute<CommandLineSwitchAttribute>() })
                .Where(item => item.attribute != null)
                .Select(item => new SwitchInfo(item.attribute, item.property))
                .ToList();
        }

        /// <summary>
        /// Every switch of the target, in the order its properties are declared.
        /// </summary>
        public IList<SwitchInfo> Switches { get; }

        /// <summary>
        /// Why the last <see cref="Parse"/> failed; null after a parse that succeeded.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Sets the target's property of each switch given. Returns false on the first argument that
        /// is no known switch or a string switch without its value.
        /// </summary>
        public bool Parse()
        {
            this.Error = null;
            for (int i = 0; i < this.arguments.Length; i++)
            {
                string argument = this.arguments[i];
                SwitchInfo switchInfo = argument.StartsWith("/", StringComparison.Ordinal)
                    ? this.Switches.FirstOrDefault(s => Regex.IsMatch(argument.Substring(1), "^(?:" + s.Name + ")$", RegexOptions.IgnoreCase))
                    : null;
                if (switchInfo == null)
                {
                    this.Error = string.Format(CultureInfo.InvariantCulture, "Unknown argument '{0}'.", argument);
                    return false;
                }

                if (switchInfo.Property.PropertyType == typeof(bool))
                {
                    switchInfo.Property.SetValue(this.target, true);
                }
                else if (i + 1 < this.arguments.Length)
                {
                    switchInfo.Property.SetValue(this.target, this.arguments[++i]);
                }
                else
                {
                    this.Error = string.Format(CultureInfo.InvariantCulture, "Switch '{0}' needs a value.", argument);
                    return false;
                }
                switchInfo.IsSet = true;
            }
            return true;
        }
    }
}
