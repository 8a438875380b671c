// Stand-in for the CDS client library's calling-rights (access) profiles: views of the stand-in's
// store list "AccessProfiles" (IpPbx.Configuration.Model.Entities.AccessProfile).
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataClientLib.Data;

namespace SWConfigDataClientLib.Proxies.AccessProfiles
{
    /// <summary>
    /// One called party pattern of a profile, allowed or denied.
    /// </summary>
    public class AccessProfileItemEntry
    {
        public string CalledParty { get; set; }

        public bool Deny { get; set; }
    }

    public class AccessProfileEntry
    {
        public AccessProfileEntry() : this(new AccessProfile())
        {
        }

        internal AccessProfileEntry(AccessProfile profile)
        {
            this.Entity = profile;
            this.AccessProfileItemEntryCollection.AddRange(profile.Items.Select(x => new AccessProfileItemEntry { CalledParty = x.CalledParty, Deny = x.Deny }));
        }

        internal AccessProfile Entity { get; }

        public int ProfileID => this.Entity.ProfileID;

        public string Name { get => this.Entity.Name; set => this.Entity.Name = value; }

        public string Description { get => this.Entity.Description; set => this.Entity.Description = value; }

        public List<AccessProfileItemEntry> AccessProfileItemEntryCollection { get; } = new List<AccessProfileItemEntry>();
    }

    public class AccessProfileEnum : EntryEnum<AccessProfileEntry, List<AccessProfileEntry>>
    {
        public void ExecuteAllFilter(OrderByList orderBy)
        {
            this.Fill(StoreList.Read<AccessProfile>(AccessProfile.StoreKey).OrderBy(x => x.ProfileID).Select(x => new AccessProfileEntry(x)));
        }

        /// <summary>
        /// Saves the profiles of the primary collection with their items; new ones get their IDs.
        /// </summary>
        public void Update()
        {
            StoreList.Update<AccessProfile>(AccessProfile.StoreKey, profiles =>
            {
                foreach (var entry in this.PrimaryCollection)
                {
                    var profile = entry.Entity;
                    profile.Items = entry.AccessProfileItemEntryCollection.Select(x => new AccessProfileItem { CalledParty = x.CalledParty, Deny = x.Deny }).ToList();
                    profiles.RemoveAll(x => profile.ProfileID != 0 && x.ProfileID == profile.ProfileID);
                    if (profile.ProfileID == 0)
                    {
                        profile.ProfileID = StoreList.NextId(profiles, x => x.ProfileID);
                    }
                    profiles.Add(profile);
                }
            });
        }
    }
}
