using System.Collections.Generic;

namespace IpPbx.DCF.Provisioning.Model
{
    /// <summary>
    /// (Parts of) a device's data, e.g. its MAC address, Ipei or vendor are usually available by querying a device's user agent 
    /// while it connects to the DCF. Today each device vendor implements a template format including vendor specific definitions. 
    /// Hence and because we're compatible with velvodex clients and devices, we need to have a reference to both the DCF deviceId as 
    /// well as the template(FileName) which are unknowen in targeted HandleRequest() and HandleGetInitialContent() methods.
    /// </summary>
    public class DeviceContext
    {
        /// <summary>
        /// All strings start as empty rather than null, Scope as StaticFile and DataScope as None,
        /// so an unfilled context requests no data.
        /// </summary>
        public DeviceContext()
        {
            Vendor = string.Empty;
            MacAddress = string.Empty;
            Ipei = string.Empty;
            DeviceTypeId = string.Empty;
            TemplateFileName = string.Empty;
            Scope = Scope.StaticFile;
            DataScope = DataScope.None;
            LinkedDeviceClasses = new List<DeviceClass>();
            LinkedDeviceId = string.Empty;
            LinkedDeviceScope = DataScope.None;
            KeepCredentials = false;
            WebContentType = string.Empty;
            FirmwareVersion = string.Empty;
            UpdateDevice = false;
            // Parameters holds request query values such as those keyed by VelvodexParameter.
            Parameters = new Dictionary<string, string>();
        }

        public string Vendor { get; set; }

        public string MacAddress { get; set; }

        public string Ipei { get; set; }

        public string DeviceTypeId { get; set; }

        public string TemplateFileName { get; set; }

        /// <summary>
        /// Not set by the constructor; it stays null until a builder assigns itself.
        /// </summary>
        public IProvisioningFileBuilder Builder { get; set; }

        public Scope Scope { get; set; }

        public DataScope DataScope { get; set; }

        public DataScope LinkedDeviceScope { get; set; }

        public string LinkedDeviceId { get; set; }

        public bool KeepCredentials { get; set; }

        public ICollection<DeviceClass> LinkedDeviceClasses { get; set; }

        public string WebContentType { get; set; }

        public string FirmwareVersion { get; set; }

        public bool UpdateDevice { get; set; }

        public IDictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Stays null when provisioning succeeded; a builder sets it to report an HTTP status
        /// instead of content.
        /// </summary>
        public ProvisioningError ProvisioningError { get; set; }
        public bool Supports_mTls { get; set; }
        public bool SkipCreatingNewCredentialsIfDualCell { get; set; }
        public bool SkipCreatingNewCredentialsIfNotMaster { get; set; }
        public bool NoContentForSlaveBases { get; set; }
    }
}
