/*
 * Describes one device model a vendor supports, as returned by
 * IDeviceTypeInfo.GetSupportedDeviceInfos: identity and class, key capacity, firmware defaults,
 * DECT limits and feature switches.
 */
using System.Collections.Generic;

namespace IpPbx.DCF.Provisioning.Model
{
    public class VendorDeviceInfo
    {
        /// <summary>
        /// VendorId, AllowedFirmwareUrlSchemes and CanBeMixedWith start as empty strings and
        /// CheckFirmwareOnRegister starts as true; the other reference properties start null.
        /// </summary>
        public string VendorId { get; set; } = string.Empty;
        public DeviceClass DeviceClass { get; set; }
        public string VendorName { get; set; }
        public string DeviceTypeName { get; set; }
        public string PictureName { get; set; }
        public string DeviceTypeId { get; set; }
        public string DectSystemType { get; set; }
        public int ProgrammableKeysCount { get; set; }
        public int MaxKeyModuleCount { get; set; }
        public string SupportedKeyModules { get; set; }
        public IEnumerable<DeviceKeyFunction> SupportedKeyFunctions { get; set; }
        public bool SupportsLogoOnDevice { get; set; }
        public ProvisioningEventType ProvisioningEvent { get; set; }
        public string DefaultFirmwareUrl { get; set; }
        public string DefaultFirmwareVersion { get; set; }
        public bool SupportCustomFile { get; set; }
        public bool SupportsOpenVpn { get; set; }
        public bool IsSariRequired { get; set; }
        public int MaxBaseStations { get; set; }
        public int MaxHandsets { get; set; }
        public string AllowedFirmwareUrlSchemes { get; set; } = string.Empty;
        public bool CheckFirmwareOnRegister { get; set; } = true;
        public string CanBeMixedWith { get; set; } = string.Empty;
        public bool Supports_mTls { get; set; }
    }
}
