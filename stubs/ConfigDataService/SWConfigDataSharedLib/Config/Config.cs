// Stand-in for the CDS shared library's service configuration calls: the CDS service of the
// stand-in is its store, which answers whenever it can be read.
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataSharedLib.Config
{
    public static class Config
    {
        /// <summary>
        /// Whether the CDS runs in setup mode: the global config item CDS/Setup/SetupModus.
        /// </summary>
        public static bool GetSetupModusEnabled(string ipAddress, ushort tcpPort)
        {
            var items = Store.Read<List<GlobalConfigItem>>(GlobalConfigItem.StoreKey) ?? new List<GlobalConfigItem>();
            var item = items.Find(x => x.Is("CDS", "Setup", "SetupModus"));
            return item != null && System.Convert.ToInt32(item.Value) != 0;
        }
    }
}
