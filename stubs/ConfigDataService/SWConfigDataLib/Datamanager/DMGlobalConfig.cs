// Stand-in for the CDS data manager of global configuration items: the items are kept in the
// stand-in's store under "GlobalConfigItems" (the connection string names the real database and
// is not used).
using System.Data;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataLib.Datamanager
{
    public class DMGlobalConfig
    {
        public DMGlobalConfig(string connectionString)
        {
        }

        /// <summary>
        /// The item's value, null when there is none.
        /// </summary>
        public object ReadGlobalConfigItem(string section, string subSection, string key)
        {
            return StoreList.Read<GlobalConfigItem>(GlobalConfigItem.StoreKey).Find(x => x.Is(section, subSection, key))?.Value;
        }

        /// <summary>
        /// The item's value, or defaultValue when there is none (then stored when writeDefault).
        /// </summary>
        public object ReadGlobalConfigItem(string section, string subSection, string key, object defaultValue, bool writeDefault)
        {
            var value = this.ReadGlobalConfigItem(section, subSection, key);
            if (value != null)
            {
                return value;
            }
            if (writeDefault)
            {
                this.WriteGlobalConfigItem(section, subSection, key, defaultValue);
            }
            return defaultValue;
        }

        public void WriteGlobalConfigItem(string section, string subSection, string key, object value)
        {
            StoreList.Update<GlobalConfigItem>(GlobalConfigItem.StoreKey, items =>
            {
                items.RemoveAll(x => x.Is(section, subSection, key));
                items.Add(new GlobalConfigItem { Section = section, SubSection = subSection, Key = key, Value = value });
            });
        }

        /// <summary>
        /// Fills the one global configuration row; its SIP realm is the item CDS/GlobalConfig/DefaultSIPRealm.
        /// </summary>
        public void fillDataSet(ref DataSetGlobalConfig dataSet)
        {
            dataSet.GlobalConfig.Clear();
            dataSet.GlobalConfig.AddRow("DefaultSIPRealm", this.ReadGlobalConfigItem("CDS", "GlobalConfig", "DefaultSIPRealm"));
            dataSet.AcceptChanges();
        }
    }
}
