using System.Xml.XPath;
namespace IpPbxConfigurationEngine
{
    /// <summary>
    /// Decides from configured conditions whether a task may run.
    /// </summary>
    public interface ITaskConditionEvaluator
    {
        IConfigurationEngine Engine { get; set; }

        /// <summary>
        /// True when the configured conditions are met.
        /// </summary>
        bool Evaluate();

        /// <summary>
        /// Load the <c>Condition</c> elements of the specified conditional evaluator.
        /// </summary>
        /// <param name="configurationElement">Owner element of <c>Condition</c> elements</param>
        void LoadConditions(IXPathNavigable configurationElement);
    }
}
