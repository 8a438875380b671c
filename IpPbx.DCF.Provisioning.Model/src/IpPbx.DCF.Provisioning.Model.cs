/*
 * Shared vocabulary between the provisioning host and vendor plug-ins: the section classes that
 * DeviceConfiguration aggregates, flag and enum types that select sections and device kinds, and
 * the contracts a vendor implements. IProvisioningFileBuilder.GetDeviceContext yields the
 * DeviceContext that GetProvisioning later takes, together with the vendor's default config file
 * and a filled DeviceConfiguration, to produce the output stream. IDeviceTypeInfo lists supported
 * devices and parses SIP user agents, and ILog receives trace output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace IpPbx.DCF.Provisioning.Model
{
    public static class VelvodexParameter
    {
        /// <summary>
        /// Key strings looked up in DeviceContext.Parameters; changing them changes which keys a
        /// request must carry.
        /// </summary>
        public const string DeviceID = "deviceID";
        public const string KeepCredentials = "keepCredentials";
    }

    /// <summary>
    /// Vendor-neutral error codes; each vendor maps them to its own ProvisioningError through
    /// IProvisioningFileBuilder.GetVendorSpecificError.
    /// </summary>
    public enum VelvodexProvisioningError
    {
        LinkedDeviceNotFound = 0,
        LinkedDeviceNotFoundInDectSystem,
    }

    public class DeviceKey
    {
        /// <summary>
        /// KeyModule together with KeyIndex addresses one programmable key.
        /// </summary>
        public int KeyModule { get; set; }

        public int KeyIndex { get; set; }

        public DeviceKeyFunction Function { get; set; }

        public string Label { get; set; }

        public string DialNumber { get; set; }

        public bool BlfNumber { get; set; }

        public string InternalNumber { get; set; }
    }

    public class SipConfiguration
    {
        public bool UseAsSystemPhone { get; set; }

        public int SipProxyPort { get; set; }

        public int SipRemoteProxyPort { get; set; }

        public int UaCstaProxyPort { get; set; }

        public string SipServerAddress { get; set; }

        public string SipTransportMode { get; set; }

        public string SipRealm { get; set; }
    }

    public class SipCredentialsDcf
    {
        public string SipUserName { get; set; }

        public string SipUserId { get; set; }

        public string SipPassword { get; set; }
    }

    public class ExtensionConfiguration
    {
        public string Extension { get; set; }

        public string DisplayName { get; set; }
    }

    public class LdapConfiguration
    {
        public string LdapServerAddress { get; set; }

        public int LdapPort { get; set; }

        public string LdapBaseDn { get; set; }

        public string LdapUsername { get; set; }

        public string LdapPassword { get; set; }
    }

    public class CallJournalConfiguration
    {
        public string GetUrl { get; set; }

        public string DeleteUrl { get; set; }

        public string DeleteEntryUrl { get; set; }

        public string PutEntryViewedUrl { get; set; }

        public string PutAllViewedUrl { get; set; }

        /// <summary>
        /// Placeholder strings kept beside the URLs above; this class stores them but does no
        /// substitution itself.
        /// </summary>
        public string EntryIdPlaceholder { get; set; }

        public string DeviceIdPlaceholder { get; set; }
    }

    public class HotdeskingConfiguration
    {
        public string GetLogonUrl { get; set; }

        public string GetLogoffUrl { get; set; }
    }

    public class AutoProvisioning
    {
        public string ProvisioningUrl { get; set; }

        public string ProvisioningUrl4mTls { get; set; }

        public string DeviceStatusUrl { get; set; }

        public string DeviceIdPlaceholder { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Sari { get; set; }

        public string MasterBaseMacAddress { get; set; }
    }

    public class DeviceInfo
    {
        public string Mac { get; set; }

        public string Ipei { get; set; }

        public string FriendlyName { get; set; }

        public string FirmwareVersion { get; set; }

        public string DeviceTypeId { get; set; }

        public bool RemoteFeatureEnabled { get; set; }

        public int? DectSystemId { get; set; }
    }

    public class LanguageAndCultureConfiguration
    {
        public ProvisioningLanguage Language { get; set; }

        public RegionInfo Region { get; set; }

        public TimeZoneInfo TimeZone { get; set; }

        public DateTime? DlstStart { get; set; }

        public DateTime? DlstEnd { get; set; }

        /// <summary>
        /// All three daylight-saving values are nullable, so each can be left unset independently
        /// of TimeZone.
        /// </summary>
        public int? DlstOffset { get; set; }

        public string SntpServer { get; set; }
    }

    public class CertificateConfiguration
    {
        public string TrustedCertificatesThumbprint { get; set; }
    }

    public class FirmwareConfiguration
    {
        public string DeviceTypeId { get; set; }

        public string DeviceFirmwareDownloadUrl { get; set; }

        public string DeviceTargetFirmwareVersion { get; set; }

        public bool IsDefaultFirmware { get; set; }
    }

    public class UserConfiguration
    {
        public bool LoggedIn { get; set; }

        public string DisplayName { get; set; }

        public string CallPickupAlert { get; set; }

        public string UserPin { get; set; }
    }

    public class LabelConfiguration
    {
        public string LabelLoggedOff { get; set; }

        public string LabelUnassigned { get; set; }

        public string LabelLdapShort { get; set; }

        public string LabelLdap { get; set; }
    }

    public class GlobalConfiguration
    {
        public string TransportMode { get; set; }

        public string InternalNumberLength { get; set; }

        public string ServerAddress { get; set; }

        public string VelvodexRps { get; set; }
    }

    /// <summary>
    /// Each member is a distinct bit, so sections combine with |. Example: SipConfiguration |
    /// SipCredentials = 0x4 | 0x8 = 0xC, and (scope &amp; DataScope.SipCredentials) != 0 tests for
    /// one of them. None (0) selects no section.
    /// </summary>
    [Flags]
    public enum DataScope
    {
        None = 0,
        Hotdesking = 0x00000001,
        Extensions = 0x00000002,
        SipConfiguration = 0x00000004,
        SipCredentials = 0x00000008,
        AutoProvisioning = 0x00000010,
        CallJournal = 0x00000020,
        LanguageAndCulture = 0x00000040,
        LocalWebAccess = 0x00000080,
        Firmware = 0x00000100,
        FunctionKeys = 0x00000200,
        Ldap = 0x00000400,
        LinkedDevices = 0x00000800,
        DeviceInfo = 0x00001000,
        Certificate = 0x00002000,
        User = 0x00004000,
        Global = 0x00008000,
        Label = 0x00010000,
        CustomParameterFile = 0x00020000
    }

    /// <summary>
    /// Numbered from 0 without explicit values, so Phone is the default.
    /// </summary>
    public enum DeviceClass
    {
        Phone,
        KeyModule,
        DectBase,
        DectHandset
    }

    /// <summary>
    /// None is 0, so a DeviceKey whose Function is never set has no function.
    /// </summary>
    public enum DeviceKeyFunction
    {
        None = 0,
        SpeedDial,
        DoNotDisturb,
        Mute,
        Hold,
        CallTransfer,
        Conference,
        Redial,
        RingerOff,
        Headset,
        CallPickup,
        LogonLogoff,
        InternalNumber,
    }

    public interface IDeviceTypeInfo
    {
        ICollection<VendorDeviceInfo> GetSupportedDeviceInfos();

        string GetMacAddressFromSipUserAgentString(string userAgent);

        /// <summary>
        /// On success, hands back the matching expression and the device type id through the out
        /// parameters.
        /// </summary>
        bool TryParseSipUserAgentString(string userAgent, out SipUserAgentRegExpression sipUserAgentRegExpression, out string deviceTypeId);

        /// <summary>
        /// Besides the boolean result, reports through supportsOpnVpn whether the vendor device
        /// supports OpenVPN.
        /// </summary>
        bool IsVendorMacAddress(string macAddress, out bool supportsOpnVpn);
    }

    public interface ILog
    {
        void Trace(TraceLevel level, string method, string line, params object[] args);
        void Trace(MemoryStream stream, DeviceContext deviceContext);
    }

    /// <summary>
    /// DCF is "dump" since we don't know anything about provisioning data in terms of vendor specific templates,
    /// binary format, encryption etc. Hence we lookup the file in filesystem at /provisioning/&lt;vendor&gt;/placeholder[.ext]
    /// and pass it in unmodified. The DCF knows all templates required from boostrapping for e.g. downloading firmware.  
    /// </summary>
    /// <remarks>Vendor prefixes won't work here because GetInitialContent() provides &lt;mac&gt;[.ext]
    /// Devices get to know their vendor id in GetMacAddress()</remarks>
    public interface IProvisioningFileBuilder
    {
        string GetMacAddressFromHttpUserAgentString(ILog logger, string userAgent);

        /// <summary>
        /// filename and ext come from the requested path and parameters from the request; the
        /// returned DeviceContext carries the builder and the scopes used by GetProvisioning.
        /// </summary>
        DeviceContext GetDeviceContext(ILog logger, string userAgent, string filename, string ext, IDictionary<string, string> parameters);

        /// <summary>
        /// Derives a context for a device attached to parentDeviceContext, identified by IPEI, MAC,
        /// type and firmware.
        /// </summary>
        DeviceContext GetLinkedDeviceContext(DeviceContext parentDeviceContext, string ipei, string macAddress, string deviceTypeId, string firmwareVersion);

        Stream GetProvisioning(StreamReader defaultConfigFile, DeviceConfiguration config, DeviceContext deviceContext);

        /// <summary>
        /// Overload that also receives a custom parameter file;
        /// GetCustomParamterSupportingDeviceIds lists the device type ids for which one applies.
        /// </summary>
        Stream GetProvisioning(StreamReader defaultConfigFile, DeviceConfiguration config, DeviceContext deviceContext, StreamReader customParameterFile);

        IEnumerable<string> GetCustomParamterSupportingDeviceIds();

        /// <summary>
        /// Both methods return a vendor name plus a list of files, for an OpenVPN setup or for a
        /// plain redirect to another provisioning URL.
        /// </summary>
        VelvodexRpsDeviceProvisioning GetOpenVpnDeviceProvisioning(StreamReader defaultConfigFile, OpenVpnDeviceConfig openVpnDeviceConfig);

        VelvodexRpsDeviceProvisioning GetRedirectDeviceProvisioning(RedirectDeviceConfig redirectDeviceConfig);

        ProvisioningError GetVendorSpecificError(VelvodexProvisioningError velvodexProvisioningError);

        IDeviceTypeInfo GetDeviceTypeInfo();

        Stream FormatCallJournal(ICollection<Call> calls);
    }

    public enum ProvisioningEventType
    {
        UaProfile = 0,
        CheckSync = 1, // polycom: check-sync, snom: firmware/settings  grandstream: eventFwupdate, keyChange
        ContactMe = 2 // yealink subscribe to SIP Server
    }

    public enum ProvisioningLanguage
    {
        English,
        German,
        Italian,
        French,
        Dutch
    }

    /// <summary>
    /// Used by IProvisioningFileBuilder.GetProvisioning()
    /// </summary>
    public enum Scope
    {
        /// <summary>
        /// StaticFile is 0 and is also what the DeviceContext constructor sets explicitly.
        /// </summary>
        StaticFile = 0,
        ContextSpecific,
        Certificate,
    }
}
