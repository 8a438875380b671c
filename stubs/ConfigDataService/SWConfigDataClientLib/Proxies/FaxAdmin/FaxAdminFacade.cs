// Stand-in for the CDS client library's fax administration facade: the fax channels (store key
// "FaxChannels") and the fax server settings (see FaxServerConfigEntry) of the stand-in's store, and
// the fax licences, the global config items Server/Licensing/FaxChannels and VoiceChannels.
using System.Collections.Generic;
using ConfigDataService.StandIn;
using SWConfigDataClientLib.Proxies.FaxServerConfig;
using SWConfigDataLib.Datamanager;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib.Proxies.FaxAdmin
{
    public enum EFaxChannelStatus
    {
        EFaxChannelReadyToReceive,
    }

    public enum EFaxChannelReservationMode
    {
        EFaxCRMReserveNoChannels,
    }

    public class FaxChannelEntry
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public EFaxChannelStatus Status { get; set; }

        public string StatusString { get; set; }

        public bool SendMode { get; set; }

        public bool ReceiveMode { get; set; }

        public string StationID { get; set; }

        public EFaxChannelReservationMode ReservationMode { get; set; }

        public string ReservedNumbers { get; set; }

        public string DefaultNumbers { get; set; }
    }

    public class FaxAdminFacade
    {
        private const string ChannelsKey = "FaxChannels";

        public List<FaxChannelEntry> EnumFaxChannels()
        {
            return StoreList.Read<FaxChannelEntry>(ChannelsKey);
        }

        public void AddFaxChannel(FaxChannelEntry channel)
        {
            StoreList.Update<FaxChannelEntry>(ChannelsKey, channels =>
            {
                if (channels.Exists(x => x.Name == channel.Name))
                {
                    throw new SArgumentException("Fax channel " + channel.Name + " already exists");
                }
                channels.Add(channel);
            });
        }

        /// <summary>
        /// The licensed voice and fax channels and user licences, 0 where none is licensed.
        /// </summary>
        public void GetTotalLicenses(out uint numVoiceChannels, out uint numFaxChannels, out int numLicenseUsers)
        {
            var config = new DMGlobalConfig(null);
            numVoiceChannels = System.Convert.ToUInt32(config.ReadGlobalConfigItem("Server", "Licensing", "VoiceChannels", 0, false));
            numFaxChannels = System.Convert.ToUInt32(config.ReadGlobalConfigItem("Server", "Licensing", "FaxChannels", 0, false));
            numLicenseUsers = System.Convert.ToInt32(config.ReadGlobalConfigItem("Server", "Licensing", "Users", 0, false));
        }

        /// <summary>
        /// The stored fax server settings; a store that holds none throws SConfigException.
        /// </summary>
        public FaxServerConfigEntry GetFaxServerSettings()
        {
            return FaxServerConfigEntry.Read() ?? throw new SConfigException("The fax server settings do not exist.");
        }

        public void SetFaxServerSettings(FaxServerConfigEntry settings)
        {
            settings.Write();
        }
    }
}
