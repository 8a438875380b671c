// Stand-in for the CDS group and location adapters: groups and locations kept in the stand-in's
// store under "Groups" and "Locations".
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataSharedLib.Exceptions;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class GroupDataAdapter
    {
        public GroupDataAdapter(string connectionString)
        {
        }

        public List<Group> GetAllGroups()
        {
            return StoreList.Read<Group>(Group.StoreKey);
        }

        public void UpdateGroup(Group group)
        {
            StoreList.Update<Group>(Group.StoreKey, groups =>
            {
                var index = groups.FindIndex(x => x.GroupId == group.GroupId);
                if (index < 0)
                {
                    throw new SBaseException("Group " + group.GroupId + " does not exist");
                }
                groups[index] = group;
            });
        }
    }

    public class LocationDataAdapter
    {
        public LocationDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// The default location, else the first one, else 0.
        /// </summary>
        public int GetDefaultLocationId()
        {
            var locations = StoreList.Read<Location>(Location.StoreKey);
            return (locations.Find(x => x.IsDefault) ?? (locations.Count > 0 ? locations[0] : null))?.LocationID ?? 0;
        }
    }
}
