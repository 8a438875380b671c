/*
 * Aggregates every configuration section a provisioning file can draw on: one object per section
 * plus collections for extensions, keys, firmware entries and linked devices. The constructor
 * creates every section and collection, so callers can read nested properties without null checks;
 * LocalWebAccessPassword is the only member left null. The section names line up with the
 * DataScope flags.
 */
using System.Collections.Generic;

namespace IpPbx.DCF.Provisioning.Model
{
    ///<summary>
    /// Use sub object to grub collection of configuration properties.
    /// E.g .SecurityConfiguration = new SecurityConfiguration().
    /// There is no goal to put all configuration properties in plain list in DeviceConfiguration.
    ///</summary>
    public class DeviceConfiguration
    {
        /// <summary>
        /// Each LinkedDeviceConfigurations entry is itself a DeviceConfiguration, but a new one
        /// starts with an empty linked list, so construction does not recurse.
        /// </summary>
        public DeviceConfiguration()
        {
            SipConfiguration = new SipConfiguration();
            SipCredentials = new SipCredentialsDcf();
            KeyConfiguration = new List<DeviceKey>();
            LdapConfiguration = new LdapConfiguration();
            AutoProvisioning = new AutoProvisioning();
            CallJournalConfiguration = new CallJournalConfiguration();
            HotdeskingConfiguration = new HotdeskingConfiguration();
            ExtensionConfigurations = new List<ExtensionConfiguration>();
            DeviceInfo = new DeviceInfo();
            LinkedDeviceConfigurations = new List<DeviceConfiguration>();
            LanguageAndCultureConfiguration = new LanguageAndCultureConfiguration();
            CertificateConfiguration = new CertificateConfiguration();
            FirmwareConfigurations = new List<FirmwareConfiguration>();
            UserConfiguration = new UserConfiguration();
            GlobalConfiguration = new GlobalConfiguration();
            LabelConfiguration = new LabelConfiguration();
        }

        public DeviceInfo DeviceInfo { get; set; }
        public LdapConfiguration LdapConfiguration { get; set; }

        public CallJournalConfiguration CallJournalConfiguration { get; set; }

        public HotdeskingConfiguration HotdeskingConfiguration { get; set; }

        public AutoProvisioning AutoProvisioning { get; set; }

        public SipConfiguration SipConfiguration { get; set; }

        public SipCredentialsDcf SipCredentials { get; set; }

        /// <summary>
        /// Declared as ICollection while the constructor assigns List instances; any ICollection
        /// implementation can be assigned.
        /// </summary>
        public ICollection<ExtensionConfiguration> ExtensionConfigurations { get; set; }

        public ICollection<DeviceKey> KeyConfiguration { get; set; }

        /// <summary>
        /// Nested configurations for devices attached to this one, each carrying its own full set
        /// of sections.
        /// </summary>
        public ICollection<DeviceConfiguration> LinkedDeviceConfigurations { get; set; }

        public LanguageAndCultureConfiguration LanguageAndCultureConfiguration { get; set; }

        public CertificateConfiguration CertificateConfiguration { get; set; }

        public ICollection<FirmwareConfiguration> FirmwareConfigurations { get; set; }

        public UserConfiguration UserConfiguration { get; set; }

        public GlobalConfiguration GlobalConfiguration { get; set; }

        public LabelConfiguration LabelConfiguration { get; set; }

        public string LocalWebAccessPassword { get; set; }
    }
}
