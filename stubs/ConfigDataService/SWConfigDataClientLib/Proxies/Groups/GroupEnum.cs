// Stand-in for the CDS client library's groups: views of the stand-in's store list "Groups"
// (IpPbx.Configuration.Model.Entities.Group) with their members and status signalling relations.
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataClientLib.Data;

namespace SWConfigDataClientLib.Proxies.Groups
{
    public enum SignalType
    {
        Local,
    }

    public class MembershipEntry
    {
        public int UserID { get; set; }

        public int Position { get; set; }
    }

    public class SignalRelationEntry
    {
        public SignalType Type { get; set; }

        public int GroupId { get; set; }

        public int SiteId { get; set; }

        public int SignalToGroupId { get; set; }

        public int SignalToSiteId { get; set; }
    }

    public class GroupEntry
    {
        public GroupEntry() : this(new Group())
        {
        }

        internal GroupEntry(Group group)
        {
            this.Entity = group;
            this.MembershipEntryCollection.AddRange(group.Members.Select(x => new MembershipEntry { UserID = x.UserID, Position = x.Position }));
        }

        internal Group Entity { get; }

        public int GroupID => this.Entity.GroupId;

        public string Name { get => this.Entity.Name; set => this.Entity.Name = value; }

        public string InternalName { get => this.Entity.InternalName; set => this.Entity.InternalName = value; }

        public string Comment { get => this.Entity.Comment; set => this.Entity.Comment = value; }

        public bool IsEveryoneGroup { get => this.Entity.IsEveryoneGroup; set => this.Entity.IsEveryoneGroup = value; }

        public List<MembershipEntry> MembershipEntryCollection { get; } = new List<MembershipEntry>();

        /// <summary>
        /// The group's stored status signalling relations.
        /// </summary>
        public List<SignalRelationEntry> GetSignalRelations()
        {
            var group = StoreList.Read<Group>(Group.StoreKey).Find(x => x.GroupId == this.GroupID) ?? this.Entity;
            return group.SignalRelations.Select(x => new SignalRelationEntry
            {
                Type = (SignalType)x.Type, GroupId = x.GroupId, SiteId = x.SiteId, SignalToGroupId = x.SignalToGroupId, SignalToSiteId = x.SignalToSiteId
            }).ToList();
        }

        /// <summary>
        /// Stores the group's status signalling relations, replacing the ones it had.
        /// </summary>
        public void SetSignalRelations(List<SignalRelationEntry> relations)
        {
            this.Entity.SignalRelations = relations.Select(x => new SignalRelation
            {
                Type = (int)x.Type, GroupId = x.GroupId, SiteId = x.SiteId, SignalToGroupId = x.SignalToGroupId, SignalToSiteId = x.SignalToSiteId
            }).ToList();
            StoreList.Update<Group>(Group.StoreKey, groups => groups.FindAll(x => x.GroupId == this.GroupID).ForEach(x => x.SignalRelations = this.Entity.SignalRelations));
        }
    }

    public class GroupEnum : EntryEnum<GroupEntry, List<GroupEntry>>
    {
        public void ExceuteEveryoneGroupFilter(bool isEveryoneGroup, OrderByList orderBy) => this.Filter(x => x.IsEveryoneGroup == isEveryoneGroup);

        public void ExceuteInternalNameFilter(string internalName, OrderByList orderBy) => this.Filter(x => Like(x.InternalName, internalName));

        public void ExecuteNameFilter(string name, OrderByList orderBy) => this.Filter(x => Like(x.Name, name));

        /// <summary>
        /// Saves the groups of the primary collection with their members; new ones get their IDs.
        /// </summary>
        public void Update()
        {
            StoreList.Update<Group>(Group.StoreKey, groups =>
            {
                foreach (var entry in this.PrimaryCollection)
                {
                    var group = entry.Entity;
                    group.Members = entry.MembershipEntryCollection.Select(x => new GroupMember { UserID = x.UserID, Position = x.Position }).ToList();
                    StoreList.Save(groups, group, x => x.GroupId, id => group.GroupId = id);
                }
            });
        }

        private void Filter(Func<Group, bool> match)
        {
            this.Fill(StoreList.Read<Group>(Group.StoreKey).Where(match).OrderBy(x => x.GroupId).Select(x => new GroupEntry(x)));
        }
    }
}
