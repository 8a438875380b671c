using System;
using System.Data;

namespace SWConfigDataUpdateLib.UpdateDACFx
{
    /// <summary>
    /// Typed data set of the default administrative profiles read from DefaultAdminProfiles.xml:
    /// each AdminProfile element holds its AdminProfileEntry elements (one API role each).
    /// </summary>
    public class DefaultAdminProfiles : DataSet
    {
        public DefaultAdminProfiles()
        {
            DataSetName = "DefaultAdminProfiles";
            AdminProfile = new AdminProfileDataTable();
            AdminProfileEntry = new AdminProfileEntryDataTable();
            Tables.Add(AdminProfile);
            Tables.Add(AdminProfileEntry);
            Relations.Add(new DataRelation("AdminProfile_AdminProfileEntry", AdminProfile.Columns["AdminProfile_Id"],
                                           AdminProfileEntry.Columns["AdminProfile_Id"]) { Nested = true });
        }

        public AdminProfileDataTable AdminProfile { get; }

        public AdminProfileEntryDataTable AdminProfileEntry { get; }

        public class AdminProfileDataTable : TypedTableBase<AdminProfileRow>
        {
            public AdminProfileDataTable()
            {
                TableName = "AdminProfile";
                Columns.Add(new DataColumn("AdminProfile_Id", typeof(int)) { AutoIncrement = true, ColumnMapping = MappingType.Hidden });
                Columns.Add("Type", typeof(short));
                Columns.Add("Name", typeof(string));
                Columns.Add("DisplayName", typeof(string));
                Columns.Add("bHidden", typeof(bool));
                Columns.Add("bSystem", typeof(bool));
                Columns.Add("Description", typeof(string));
                Columns.Add("RequiredSecurityLevel", typeof(int));
                PrimaryKey = new[] { Columns["AdminProfile_Id"] };
            }

            protected override Type GetRowType() => typeof(AdminProfileRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new AdminProfileRow(builder);
        }

        public class AdminProfileRow : DataRow
        {
            internal AdminProfileRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short Type => (short)this["Type"];

            public string Name => (string)this["Name"];

            public string DisplayName => (string)this["DisplayName"];

            public bool bHidden => (bool)this["bHidden"];

            public bool bSystem => (bool)this["bSystem"];

            public string Description => IsNull("Description") ? string.Empty : (string)this["Description"];

            public int RequiredSecurityLevel => (int)this["RequiredSecurityLevel"];

            public AdminProfileEntryRow[] GetAdminProfileEntryRows()
            {
                return (AdminProfileEntryRow[])GetChildRows(Table.DataSet.Relations["AdminProfile_AdminProfileEntry"]);
            }
        }

        public class AdminProfileEntryDataTable : TypedTableBase<AdminProfileEntryRow>
        {
            public AdminProfileEntryDataTable()
            {
                TableName = "AdminProfileEntry";
                Columns.Add(new DataColumn("AdminProfile_Id", typeof(int)) { ColumnMapping = MappingType.Hidden });
                Columns.Add("APIRoleName", typeof(string));
            }

            protected override Type GetRowType() => typeof(AdminProfileEntryRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new AdminProfileEntryRow(builder);
        }

        public class AdminProfileEntryRow : DataRow
        {
            internal AdminProfileEntryRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string APIRoleName => (string)this["APIRoleName"];
        }
    }
}
