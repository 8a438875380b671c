// Stand-in for the CDS client's global configuration items: a view of the items the stand-in keeps
// as a list under "GlobalConfigItems" (the same list the data managers of the database setup write).
// A fresh store holds none: its server type is then Standalone, which is not Master.
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataClientLib.Proxies.GlobalConfig
{
    public enum ServerType
    {
        Standalone,
        Master,
    }

    public class GlobalConfigItems
    {
        /// <summary>
        /// The item CDS/GlobalConfig/ServerType.
        /// </summary>
        public ServerType ServerType
        {
            get
            {
                var value = StoreList.Read<GlobalConfigItem>(GlobalConfigItem.StoreKey).Find(x => x.Is("CDS", "GlobalConfig", "ServerType"))?.Value;
                return value is int type ? (ServerType)type : ServerType.Standalone;
            }
        }
    }
}
