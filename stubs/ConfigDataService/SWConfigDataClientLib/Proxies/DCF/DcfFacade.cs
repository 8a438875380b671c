// Stand-in for the CDS facade of the device configuration framework (DCF): the phones' provisioning
// URL and the DCF devices, served from the stand-in's store file ("DcfProvisioning", "UserDcfDevices").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Parameters;

namespace SWConfigDataClientLib.Proxies.DCF
{
    public class DcfFacade
    {
        private const string ProvisioningKey = "DcfProvisioning";
        private const string DevicesKey = "UserDcfDevices";
        private const int ProvisioningPort = 9100;

        /// <summary>
        /// Marks the LDAP configuration as changed, so phones fetch it with their next provisioning.
        /// </summary>
        public void UpdateLdapConfiguration()
        {
            Store.Update<DcfProvisioning>(ProvisioningKey, p => p.LdapConfigurationChanged = DateTime.UtcNow);
        }

        /// <summary>
        /// Asks every phone known by a phone id to re-provision; true when there was one to ask.
        /// </summary>
        public bool NotifyAllDcfPhones()
        {
            var phones = this.Devices().Where(d => d.DcfDeviceType == DcfDeviceType.Phone && !string.IsNullOrWhiteSpace(d.PhoneID)).ToList();
            Store.Update<DcfProvisioning>(ProvisioningKey, p => p.PhonesNotified = DateTime.UtcNow);
            return phones.Count > 0;
        }

        public void SetAutoDetectUrlFlag(bool autoDetect)
        {
            Store.Update<DcfProvisioning>(ProvisioningKey, p => p.AutoDetectUrl = autoDetect);
        }

        /// <summary>
        /// Sets the provisioning URL from this server's name: the Beldanix server name when one is
        /// configured, else the host name; only while auto detection is on.
        /// </summary>
        public void SetProvisioningUrlByAutoDetection()
        {
            var configuration = Store.Read<BeldanixConfiguration>("BeldanixConfiguration/IpPbxServer");
            var host = string.IsNullOrWhiteSpace(configuration?.ServerName) ? Dns.GetHostName() : configuration.ServerName;
            Store.Update<DcfProvisioning>(ProvisioningKey, p =>
            {
                if (p.AutoDetectUrl)
                {
                    p.ProvisioningUrl = "https://" + host + ":" + ProvisioningPort + "/";
                }
            });
        }

        public List<UserDcfDevice> GetUserDcfDevices(UserDcfDeviceQueryParameters parameters, out int totalCount)
        {
            var devices = this.Devices().Where(d => parameters == null || d.DcfDeviceType == parameters.DcfDeviceType).ToList();
            totalCount = devices.Count;
            return devices;
        }

        private List<UserDcfDevice> Devices()
        {
            return Store.Read<List<UserDcfDevice>>(DevicesKey) ?? new List<UserDcfDevice>();
        }
    }

    public class DcfProvisioning
    {
        public bool AutoDetectUrl { get; set; }

        public string ProvisioningUrl { get; set; }

        public DateTime LdapConfigurationChanged { get; set; }

        public DateTime PhonesNotified { get; set; }
    }
}
