// Stand-in for the CDS global configuration items, stored by the stand-in under "GlobalConfigItems".
// A fresh store holds none: its server type is the first member, which is not Master.
namespace SWConfigDataClientLib.Proxies.GlobalConfig
{
    public enum ServerType
    {
        Standalone,
        Master,
    }

    public class GlobalConfigItems
    {
        public const string StoreKey = "GlobalConfigItems";

        public ServerType ServerType { get; set; }
    }
}
