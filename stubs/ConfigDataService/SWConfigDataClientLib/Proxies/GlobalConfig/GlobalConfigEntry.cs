// Stand-in for the CDS client library's global configuration entry: the one row of the global
// configuration, whose columns the stand-in keeps as the global config items CDS/GlobalConfig/<column>
// (the list "GlobalConfigItems" that the data managers of the database setup use too).
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataLib.Datamanager;

namespace SWConfigDataClientLib.Proxies.GlobalConfig
{
    public enum MessagingSystem
    {
        IM_Old,
        IM_OK_v2,
    }

    public enum ServerMediaEncryptionType
    {
        Optional,
    }

    public enum SRecDirection
    {
        RecBothDirections,
    }

    public enum RecordingCodec
    {
        WAV_PCMU,
    }

    public enum SLogCDRMode
    {
        SPRecordOff,
        SPRecordPowerCloud,
    }

    public enum SIPAuthMode
    {
        ExtensionNumber,
    }

    public class GlobalConfigEntry : ValueEntry
    {
        private const string Section = "CDS";
        private const string SubSection = "GlobalConfig";

        public string DefaultSkinFileName { get => this.Get<string>(); set => this.Set(value); }

        public bool IsDefaultSkinFileNameNull => this.IsNull(nameof(DefaultSkinFileName));

        public string DefaultVoiceMailFile { get => this.Get<string>(); set => this.Set(value); }

        public bool IsDefaultVoiceMailFileNull => this.IsNull(nameof(DefaultVoiceMailFile));

        public ServerMediaEncryptionType MediaEncryptionType { get => this.Get<ServerMediaEncryptionType>(); set => this.Set(value); }

        public bool IsMediaEncryptionTypeNull => this.IsNull(nameof(MediaEncryptionType));

        public string TenantDomain { get => this.Get<string>(); set => this.Set(value); }

        public bool IsTenantDomainNull => this.IsNull(nameof(TenantDomain));

        public LoginDeviceType LoginDeviceType { get => this.Get<LoginDeviceType>(); set => this.Set(value); }

        public bool IsLoginDeviceTypeNull => this.IsNull(nameof(LoginDeviceType));

        public string NumberRangeStart { get => this.Get<string>(); set => this.Set(value); }

        public bool IsNumberRangeStartNull => this.IsNull(nameof(NumberRangeStart));

        public string NumberRangeEnd { get => this.Get<string>(); set => this.Set(value); }

        public bool IsNumberRangeEndNull => this.IsNull(nameof(NumberRangeEnd));

        public SRecDirection RecDirections { get => this.Get<SRecDirection>(); set => this.Set(value); }

        public bool IsRecDirectionsNull => this.IsNull(nameof(RecDirections));

        public bool RecAll { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsRecAllNull => this.IsNull(nameof(RecAll));

        public bool RecEnabled { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsRecEnabledNull => this.IsNull(nameof(RecEnabled));

        public string DefaultConversationRecordingPath { get => this.Get<string>(); set => this.Set(value); }

        public bool IsDefaultConversationRecordingPathNull => this.IsNull(nameof(DefaultConversationRecordingPath));

        public RecordingCodec RecCodec { get => this.Get<RecordingCodec>(); set => this.Set(value); }

        public bool IsRecCodecNull => this.IsNull(nameof(RecCodec));

        public string RecFolder { get => this.Get<string>(); set => this.Set(value); }

        public bool IsRecFolderNull => this.IsNull(nameof(RecFolder));

        public string ChargingUnitCurrency { get => this.Get<string>(); set => this.Set(value); }

        public bool IsChargingUnitCurrencyNull => this.IsNull(nameof(ChargingUnitCurrency));

        public float ChargingUnitValue { get => this.Get<float>(); set => this.Set(value); }

        public bool IsChargingUnitValueNull => this.IsNull(nameof(ChargingUnitValue));

        public bool LCREnabled { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsLCREnabledNull => this.IsNull(nameof(LCREnabled));

        public string HoldMusicFile { get => this.Get<string>(); set => this.Set(value); }

        public bool IsHoldMusicFileNull => this.IsNull(nameof(HoldMusicFile));

        public int HoldmusicVolume { get => this.Get<int>(); set => this.Set(value); }

        public bool IsHoldmusicVolumeNull => this.IsNull(nameof(HoldmusicVolume));

        public string CDRFileFolder { get => this.Get<string>(); set => this.Set(value); }

        public bool IsCDRFileFolderNull => this.IsNull(nameof(CDRFileFolder));

        public SLogCDRMode LogCDRMode { get => this.Get<SLogCDRMode>(); set => this.Set(value); }

        public bool IsLogCDRModeNull => this.IsNull(nameof(LogCDRMode));

        public int HiddenCDRNumberDigits { get => this.Get<int>(); set => this.Set(value); }

        public bool IsHiddenCDRNumberDigitsNull => this.IsNull(nameof(HiddenCDRNumberDigits));

        public string DefaultSIPRealm { get => this.Get<string>(); set => this.Set(value); }

        public bool IsDefaultSIPRealmNull => this.IsNull(nameof(DefaultSIPRealm));

        public SIPAuthMode SIPAuthMode { get => this.Get<SIPAuthMode>(); set => this.Set(value); }

        public bool IsSIPAuthModeNull => this.IsNull(nameof(SIPAuthMode));

        public string StunServer { get => this.Get<string>(); set => this.Set(value); }

        public bool IsStunServerNull => this.IsNull(nameof(StunServer));

        public int StunServerPort { get => this.Get<int>(); set => this.Set(value); }

        public bool IsStunServerPortNull => this.IsNull(nameof(StunServerPort));

        public MessagingSystem MessagingSystem { get => this.Get<MessagingSystem>(); set => this.Set(value); }

        /// <summary>
        /// Whether the store holds a global configuration at all.
        /// </summary>
        internal static bool Exists()
        {
            return StoreList.Read<GlobalConfigItem>(GlobalConfigItem.StoreKey).Any(x => x.Is(Section, SubSection, x.Key));
        }

        internal static GlobalConfigEntry Read()
        {
            var entry = new GlobalConfigEntry();
            foreach (var item in StoreList.Read<GlobalConfigItem>(GlobalConfigItem.StoreKey).Where(x => x.Is(Section, SubSection, x.Key)))
            {
                entry.Values[item.Key] = item.Value;
            }
            return entry;
        }

        /// <summary>
        /// Writes the columns set since the entry was read; with refresh it then reads back what the
        /// store holds.
        /// </summary>
        public void Update(bool refresh)
        {
            var config = new DMGlobalConfig(null);
            foreach (var name in this.Changed)
            {
                config.WriteGlobalConfigItem(Section, SubSection, name, this.Values[name]);
            }
            this.Changed.Clear();
            if (refresh)
            {
                this.Values = Read().Values;
            }
        }
    }
}
