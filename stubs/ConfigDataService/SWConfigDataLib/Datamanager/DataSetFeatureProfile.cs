// Stand-in for the CDS typed data set of feature profiles and their features.
using System;
using System.Data;
using ConfigDataService.StandIn;

namespace SWConfigDataLib.Datamanager
{
    public class DataSetFeatureProfile : DataSet
    {
        public DataSetFeatureProfile()
        {
            this.FeatureProfile.Columns["FeatureProfileID"].AutoIncrement = true;
            this.FeatureProfile.Columns["FeatureProfileID"].AutoIncrementSeed = -1;
            this.FeatureProfile.Columns["FeatureProfileID"].AutoIncrementStep = -1;
            this.Tables.Add(this.FeatureProfile);
            this.Tables.Add(this.FeatureProfileEntry);
        }

        public FeatureProfileDataTable FeatureProfile { get; } = new FeatureProfileDataTable();

        public FeatureProfileEntryDataTable FeatureProfileEntry { get; } = new FeatureProfileEntryDataTable();

        public class FeatureProfileDataTable : TypedTable<FeatureProfileRow>
        {
            public FeatureProfileDataTable() : base("FeatureProfile", "FeatureProfileID", typeof(int), "Name", typeof(string),
                "DisplayName", typeof(string), "Description", typeof(string))
            {
            }
        }

        public class FeatureProfileRow : DataRow
        {
            internal FeatureProfileRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int FeatureProfileID => (int)this["FeatureProfileID"];

            public string Name => (string)this["Name"];
        }

        public class FeatureProfileEntryDataTable : TypedTable<FeatureProfileEntryRow>
        {
            public FeatureProfileEntryDataTable() : base("FeatureProfileEntry", "FeatureProfileID", typeof(int), "FeatureID", typeof(Guid))
            {
            }
        }

        public class FeatureProfileEntryRow : DataRow
        {
            internal FeatureProfileEntryRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int FeatureProfileID => (int)this["FeatureProfileID"];

            public Guid FeatureID => (Guid)this["FeatureID"];
        }
    }
}
