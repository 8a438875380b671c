using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using IpPbxConfigurationEngine;

namespace ConfigurationTasks
{
    /// <summary>
    /// Base of the IpPbx configuration tasks: the installation modes the task file selects and the
    /// CDS service settings.
    /// </summary>
    public abstract class IpPbxBaseConfigurationTask : BaseConfigurationTask
    {
        /// <summary>
        /// Nothing to prepare when the task is queued; tasks that need it override this.
        /// </summary>
        public override void OnLoad()
        {
        }

        /// <summary>
        /// No parameter is needed by every task; each task checks its own after this.
        /// </summary>
        public override bool ValidateParameter()
        {
            return true;
        }

        /// <summary>
        /// An installation inside a container: the parameter ContainerInstallation is exactly "true".
        /// </summary>
        protected bool IsContainerInstallation => this.IsParameterPresent("ContainerInstallation", true)
            && this.Parameters["ContainerInstallation"].ToString() == "true";

        /// <summary>
        /// A PowerCloud (VelvodexOn) installation: the parameter PowerCloudMode is exactly "true".
        /// </summary>
        protected bool IsPowerCloudMode => this.IsParameterPresent("PowerCloudMode", true)
            && this.Parameters["PowerCloudMode"].ToString() == "true";

        /// <summary>
        /// Sets the application setting of the CDS web service library in the service's config file
        /// (applicationSettings/.../setting[@name]/value); false when the file has no such setting.
        /// </summary>
        protected bool SetWebServiceLibSetting(string configFileName, XDocument configuration, string settingName, string value)
        {
            var setting = configuration.Descendants("applicationSettings").Elements().Elements("setting")
                .FirstOrDefault(x => (string)x.Attribute("name") == settingName);
            if (setting == null)
            {
                this.LogMessage(TraceEventType.Error, "Setting '{0}' not found in {1}", settingName, configFileName);
                return false;
            }
            setting.SetElementValue("value", value);
            this.LogMessage(TraceEventType.Information, "{0}: {1} = {2}", configFileName, settingName, value);
            return true;
        }
    }
}
