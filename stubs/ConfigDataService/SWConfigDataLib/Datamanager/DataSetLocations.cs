// Stand-in for the CDS typed data sets of locations and users (only those members the callers use).
using System.Data;
using ConfigDataService.StandIn;

namespace SWConfigDataLib.Datamanager
{
    public class DataSetLocations : DataSet
    {
        public DataSetLocations()
        {
            this.Tables.Add(this.Locations);
        }

        public LocationsDataTable Locations { get; } = new LocationsDataTable();

        public class LocationsDataTable : TypedTable<LocationsRow>
        {
            public LocationsDataTable() : base("Locations", "LocationID", typeof(int), "Name", typeof(string),
                "TimeZone", typeof(string), "IsDefault", typeof(bool))
            {
            }
        }

        public class LocationsRow : DataRow
        {
            internal LocationsRow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }

    public class DataSetUser : DataSet
    {
    }

    public class OrderBy
    {
    }

    public enum FileScope
    {
        Global,
        User,
        Group
    }
}
