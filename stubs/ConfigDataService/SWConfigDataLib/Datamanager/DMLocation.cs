// Stand-in for the CDS data manager of locations: kept in the stand-in's store under "Locations".
using System;
using System.Data;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataLib.Datamanager
{
    public class DMLocation
    {
        public enum SubtableNames
        {
            None,
            All
        }

        public DMLocation(string connectionString)
        {
        }

        public void fillDataSet(ref DataSetLocations dataSet, OrderBy[] orderBy, SubtableNames subtables)
        {
            foreach (var location in StoreList.Read<Location>(Location.StoreKey))
            {
                dataSet.Locations.AddRow("LocationID", location.LocationID, "Name", location.Name, "TimeZone", location.TimeZone,
                    "IsDefault", location.IsDefault);
            }
            dataSet.AcceptChanges();
        }

        /// <summary>
        /// Stores the locations of the data set; a location without time zone gets the local one.
        /// saved tells whether anything was written.
        /// </summary>
        public void updateDataSet(DataSetLocations dataSet, out bool saved)
        {
            foreach (var row in dataSet.Locations.Where(x => x.RowState != DataRowState.Deleted && x.IsNull("TimeZone")))
            {
                row["TimeZone"] = TimeZoneInfo.Local.Id;
            }
            saved = dataSet.HasChanges();
            if (!saved)
            {
                return;
            }
            StoreList.Update<Location>(Location.StoreKey, locations =>
            {
                foreach (var row in dataSet.Locations.Where(x => x.RowState == DataRowState.Modified))
                {
                    var location = locations.Find(x => x.LocationID == (int)row["LocationID"]);
                    if (location != null)
                    {
                        location.TimeZone = (string)row["TimeZone"];
                    }
                }
            });
            dataSet.AcceptChanges();
        }
    }
}
