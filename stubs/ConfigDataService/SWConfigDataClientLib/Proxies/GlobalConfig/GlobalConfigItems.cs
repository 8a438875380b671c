// Stand-in for the CDS client's global configuration items: a view of the items the stand-in keeps
// as a list under "GlobalConfigItems" (the same list the data managers of the database setup write).
// A fresh store holds none: its server type is then Standalone, which is not Master.
using System;
using IpPbx.Configuration.Controller.Adapter;
using SWConfigDataLib.Datamanager;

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
            get => (ServerType)this.ReadGlobalConfigIntItem("CDS", "GlobalConfig", "ServerType", (int)ServerType.Standalone);
        }

        public int DefaultAdminProfileID => this.ReadGlobalConfigIntItem("CDS", "GlobalConfig", "DefaultAdminProfile");

        public int DefaultFeatureProfileID => this.ReadGlobalConfigIntItem("CDS", "GlobalConfig", "DefaultFeatureProfile");

        public int DefaultEmptyFeatureProfileID => this.ReadGlobalConfigIntItem("CDS", "GlobalConfig", "DefaultEmptyFeatureProfile");

        public int DefaultCallAccessProfileID
        {
            get => this.ReadGlobalConfigIntItem("CDS", "GlobalConfig", "DefaultCallAccessProfile");
            set => this.WriteGlobalConfigItem("CDS", "GlobalConfig", "DefaultCallAccessProfile", value);
        }

        /// <summary>
        /// The ID of the default location (else the first, else 0).
        /// </summary>
        public int DefautLocationID => new LocationDataAdapter(null).GetDefaultLocationId();

        /// <summary>
        /// The item's value as a number, defaultValue when there is none.
        /// </summary>
        public int ReadGlobalConfigIntItem(string section, string subSection, string key, int defaultValue = 0)
        {
            var value = new DMGlobalConfig(null).ReadGlobalConfigItem(section, subSection, key);
            return value == null ? defaultValue : Convert.ToInt32(value);
        }

        public void WriteGlobalConfigItem(string section, string subSection, string key, object value)
        {
            new DMGlobalConfig(null).WriteGlobalConfigItem(section, subSection, key, value);
        }
    }
}
