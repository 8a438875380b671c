using System;
using System.Data;

namespace SWConfigDataUpdateLib.UpdateDACFx
{
    /// <summary>
    /// Typed data set of the default feature profiles read from DefaultFeatureProfiles.xml: each
    /// FeatureProfile element holds its FeatureProfileEntry elements (one feature ID each).
    /// </summary>
    public class DefaultFeatureProfiles : DataSet
    {
        public DefaultFeatureProfiles()
        {
            DataSetName = "DefaultFeatureProfiles";
            FeatureProfile = new FeatureProfileDataTable();
            FeatureProfileEntry = new FeatureProfileEntryDataTable();
            Tables.Add(FeatureProfile);
            Tables.Add(FeatureProfileEntry);
            Relations.Add(new DataRelation("FeatureProfile_FeatureProfileEntry", FeatureProfile.Columns["FeatureProfile_Id"],
                                           FeatureProfileEntry.Columns["FeatureProfile_Id"]) { Nested = true });
        }

        public FeatureProfileDataTable FeatureProfile { get; }

        public FeatureProfileEntryDataTable FeatureProfileEntry { get; }

        public class FeatureProfileDataTable : TypedTableBase<FeatureProfileRow>
        {
            public FeatureProfileDataTable()
            {
                TableName = "FeatureProfile";
                Columns.Add(new DataColumn("FeatureProfile_Id", typeof(int)) { AutoIncrement = true, ColumnMapping = MappingType.Hidden });
                Columns.Add("Name", typeof(string));
                Columns.Add("DisplayName", typeof(string));
                Columns.Add("Description", typeof(string));
                PrimaryKey = new[] { Columns["FeatureProfile_Id"] };
            }

            protected override Type GetRowType() => typeof(FeatureProfileRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FeatureProfileRow(builder);
        }

        public class FeatureProfileRow : DataRow
        {
            internal FeatureProfileRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Name => (string)this["Name"];

            public string DisplayName => (string)this["DisplayName"];

            public string Description
            {
                get { return IsNull("Description") ? string.Empty : (string)this["Description"]; }
                set { this["Description"] = value; }
            }

            public FeatureProfileEntryRow[] GetFeatureProfileEntryRows()
            {
                return (FeatureProfileEntryRow[])GetChildRows(Table.DataSet.Relations["FeatureProfile_FeatureProfileEntry"]);
            }
        }

        public class FeatureProfileEntryDataTable : TypedTableBase<FeatureProfileEntryRow>
        {
            public FeatureProfileEntryDataTable()
            {
                TableName = "FeatureProfileEntry";
                Columns.Add(new DataColumn("FeatureProfile_Id", typeof(int)) { ColumnMapping = MappingType.Hidden });
                Columns.Add("FeatureID", typeof(Guid));
            }

            protected override Type GetRowType() => typeof(FeatureProfileEntryRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FeatureProfileEntryRow(builder);
        }

        public class FeatureProfileEntryRow : DataRow
        {
            internal FeatureProfileEntryRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid FeatureID => (Guid)this["FeatureID"];
        }
    }
}
