// Stand-in for the CDS typed data set of administrative profiles and their API roles.
using System.Data;
using ConfigDataService.StandIn;

namespace SWConfigDataLib.Datamanager
{
    public class DataSetSecurity : DataSet
    {
        public DataSetSecurity()
        {
            this.AdminProfiles.Columns["AdminProfileID"].AutoIncrement = true;
            this.AdminProfiles.Columns["AdminProfileID"].AutoIncrementSeed = -1;
            this.AdminProfiles.Columns["AdminProfileID"].AutoIncrementStep = -1;
            this.Tables.Add(this.AdminProfiles);
            this.Tables.Add(this.AdminProfileEntries);
        }

        public AdminProfilesDataTable AdminProfiles { get; } = new AdminProfilesDataTable();

        public AdminProfileEntriesDataTable AdminProfileEntries { get; } = new AdminProfileEntriesDataTable();

        public class AdminProfilesDataTable : TypedTable<AdminProfilesRow>
        {
            public AdminProfilesDataTable() : base("AdminProfiles", "AdminProfileID", typeof(int), "Name", typeof(string),
                "bHidden", typeof(bool), "Type", typeof(short), "Description", typeof(string), "bSystem", typeof(bool),
                "DisplayName", typeof(string), "RequiredSecurityLevel", typeof(int))
            {
            }

            public AdminProfilesRow AddAdminProfilesRow(string name, bool hidden, short type, string description, bool system,
                string displayName, int requiredSecurityLevel)
            {
                return this.AddRow("Name", name, "bHidden", hidden, "Type", type, "Description", description, "bSystem", system,
                    "DisplayName", displayName, "RequiredSecurityLevel", requiredSecurityLevel);
            }
        }

        public class AdminProfilesRow : DataRow
        {
            internal AdminProfilesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int AdminProfileID => (int)this["AdminProfileID"];

            public string Name => (string)this["Name"];
        }

        public class AdminProfileEntriesDataTable : TypedTable<AdminProfileEntriesRow>
        {
            public AdminProfileEntriesDataTable() : base("AdminProfileEntries", "AdminProfileID", typeof(int), "APIRoleName", typeof(string))
            {
            }
        }

        public class AdminProfileEntriesRow : DataRow
        {
            internal AdminProfileEntriesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int AdminProfileID => (int)this["AdminProfileID"];

            public string APIRoleName => (string)this["APIRoleName"];
        }
    }
}
