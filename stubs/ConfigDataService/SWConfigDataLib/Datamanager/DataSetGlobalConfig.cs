// Stand-in for the CDS typed data set of the global configuration row.
using System.Data;
using ConfigDataService.StandIn;

namespace SWConfigDataLib.Datamanager
{
    public class DataSetGlobalConfig : DataSet
    {
        public DataSetGlobalConfig()
        {
            this.Tables.Add(this.GlobalConfig);
        }

        public GlobalConfigDataTable GlobalConfig { get; } = new GlobalConfigDataTable();

        public class GlobalConfigDataTable : TypedTable<GlobalConfigRow>
        {
            public GlobalConfigDataTable() : base("GlobalConfig", "DefaultSIPRealm", typeof(string))
            {
            }
        }

        public class GlobalConfigRow : DataRow
        {
            internal GlobalConfigRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string DefaultSIPRealm
            {
                get { return (string)this["DefaultSIPRealm"]; }
                set { this["DefaultSIPRealm"] = value; }
            }

            public bool IsDefaultSIPRealmNull() => this.IsNull("DefaultSIPRealm");
        }
    }
}
