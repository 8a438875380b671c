// Stand-in for the CDS client library's locations: views of the stand-in's store list "Locations"
// (IpPbx.Configuration.Model.Entities.Location), the list the database setup's location adapters use.
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace SWConfigDataClientLib.Proxies.Locations
{
    public class PublicAccessPrefixEntry
    {
        public string Prefix { get; set; }
    }

    public class PublicAccessPrefixEntryCollection
    {
        private readonly LocationEntry location;

        internal PublicAccessPrefixEntryCollection(LocationEntry location)
        {
            this.location = location;
        }

        public void RemoveAll() => this.location.Entity.PublicAccessPrefixes.Clear();

        public void Add(PublicAccessPrefixEntry entry) => this.location.Entity.PublicAccessPrefixes.Add(entry.Prefix);
    }

    public class LocationEntryBase
    {
        internal LocationEntryBase(Location location)
        {
            this.Entity = location;
        }

        internal Location Entity { get; }

        public int LocationID => this.Entity.LocationID;

        public string Name { get => this.Entity.Name; set => this.Entity.Name = value; }

        /// <summary>
        /// Makes this stored location the default one (and no other).
        /// </summary>
        public void SetAsDefaultLocation()
        {
            StoreList.Update<Location>(Location.StoreKey, locations => locations.ForEach(x => x.IsDefault = x.LocationID == this.LocationID));
            this.Entity.IsDefault = true;
        }
    }

    public class LocationEntry : LocationEntryBase
    {
        public LocationEntry() : this(new Location())
        {
        }

        internal LocationEntry(Location location) : base(location)
        {
            this.PublicAccessPrefixEntryCollection = new PublicAccessPrefixEntryCollection(this);
        }

        public string CountryCode { get => this.Entity.CountryCode; set => this.Entity.CountryCode = value; }

        public string AreaCode { get => this.Entity.AreaCode; set => this.Entity.AreaCode = value; }

        public string InternationalCallPrefix { get => this.Entity.InternationalCallPrefix; set => this.Entity.InternationalCallPrefix = value; }

        public string LongDistCallPrefix { get => this.Entity.LongDistCallPrefix; set => this.Entity.LongDistCallPrefix = value; }

        public PublicAccessPrefixEntryCollection PublicAccessPrefixEntryCollection { get; }

        public string DefaultPublicAccessPrefix { get => this.Entity.DefaultPublicAccessPrefix; set => this.Entity.DefaultPublicAccessPrefix = value; }

        public string SystemTimeZoneID { get => this.Entity.TimeZone; set => this.Entity.TimeZone = value; }
    }

    public class LocationEnum : EntryEnum<LocationEntryBase, List<LocationEntryBase>>
    {
        public void ExecuteFilterDefaultLocation()
        {
            this.Fill(StoreList.Read<Location>(Location.StoreKey).Where(x => x.IsDefault).Select(x => new LocationEntry(x)));
        }

        public new LocationEntry GetCurrentObject() => (LocationEntry)base.GetCurrentObject();

        /// <summary>
        /// Saves the locations of the primary collection; new ones get their IDs.
        /// </summary>
        public void Update()
        {
            StoreList.Update<Location>(Location.StoreKey, locations =>
            {
                foreach (var location in this.PrimaryCollection.Select(x => x.Entity))
                {
                    StoreList.Save(locations, location, x => x.LocationID, id => location.LocationID = id);
                }
            });
        }
    }
}
