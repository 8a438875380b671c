// Stand-in for the CDS facade of the device configuration framework (DCF): the phones' provisioning
// URL and the DCF devices, served from the stand-in's store file ("DcfProvisioning", "DcfDevices"),
// and the vendor packages ("VendorPackages"), imported from package files in "Files". The online
// firmware information service (FIS) cannot be reached from this system.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Parameters;
using IpPbx.DCF.Provisioning.Model;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib.Proxies.DCF
{
    public class DcfFacade
    {
        private const string ProvisioningKey = "DcfProvisioning";
        private const int ProvisioningPort = 9100;

        /// <summary>
        /// Milliseconds a service call may take.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Fetches the phones' firmware information from the online firmware information service.
        /// </summary>
        public bool UpdateDcfFirmwareInfosFromFis()
        {
            throw new SBaseException("The firmware information service cannot be reached from this system.");
        }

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

        public List<DcfDevice> GetUserDcfDevices(UserDcfDeviceQueryParameters parameters, out int totalCount)
        {
            var devices = this.Devices().Where(d => parameters == null || d.DcfDeviceType == parameters.DcfDeviceType).ToList();
            totalCount = devices.Count;
            return devices;
        }

        /// <summary>
        /// Reads the package's content.xml from the uploaded zip file and adds the package, inactive
        /// (replacing one of the same ID and version).
        /// </summary>
        public void ImportVendorPackageFile(Guid fileId)
        {
            var file = StoreList.Read<IpPbxFile>(IpPbxFile.StoreKey).Find(x => x.FileID == fileId);
            if (file?.Data == null)
            {
                throw new SBaseException("Vendor package file " + fileId + " not found");
            }
            Content content;
            using (var zip = new ZipArchive(new MemoryStream(file.Data), ZipArchiveMode.Read))
            {
                var entry = zip.GetEntry("content.xml");
                if (entry == null)
                {
                    throw new SBaseException("Vendor package file " + file.Name + " holds no content.xml");
                }
                using (var reader = new StreamReader(entry.Open()))
                {
                    content = Content.Deserialize(reader.ReadToEnd());
                }
            }
            var package = new VendorPackage
            {
                PackageId = content.PackageId,
                Version = content.Version,
                VendorName = content.VendorName,
                State = VendorPackageState.Inactive,
                FileID = fileId
            };
            StoreList.Update<VendorPackage>(VendorPackage.StoreKey, packages =>
            {
                packages.RemoveAll(x => x.PackageId == package.PackageId && x.Version == package.Version);
                packages.Add(package);
            });
        }

        /// <summary>
        /// Activates (deactivating the package's other versions) or deactivates the package.
        /// </summary>
        public void ActivateVendorPackage(string packageId, string version, bool activate)
        {
            StoreList.Update<VendorPackage>(VendorPackage.StoreKey, packages =>
            {
                var package = Find(packages, packageId, version);
                if (activate)
                {
                    packages.FindAll(x => x.PackageId == packageId && x.State == VendorPackageState.Active).ForEach(x => x.State = VendorPackageState.Inactive);
                }
                package.State = activate ? VendorPackageState.Active : VendorPackageState.Inactive;
            });
        }

        public void DeleteVendorPackage(string packageId, string version)
        {
            StoreList.Update<VendorPackage>(VendorPackage.StoreKey, packages => Find(packages, packageId, version).State = VendorPackageState.Deleted);
        }

        private static VendorPackage Find(System.Collections.Generic.List<VendorPackage> packages, string packageId, string version)
        {
            return packages.Find(x => x.PackageId == packageId && x.Version == version && x.State != VendorPackageState.Deleted)
                ?? throw new SBaseException("Vendor package " + packageId + " " + version + " not found");
        }

        private List<DcfDevice> Devices()
        {
            return StoreList.Read<DcfDevice>(DcfDevice.StoreKey);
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
