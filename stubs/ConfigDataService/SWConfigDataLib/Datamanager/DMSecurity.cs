// Stand-in for the CDS data manager of administrative profiles and API roles: profiles kept in
// the stand-in's store under "AdminProfiles", the API roles under "ApiRoles".
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataSharedLib.Config;

namespace SWConfigDataLib.Datamanager
{
    public class DMSecurity
    {
        public enum SubtableNames
        {
            None,
            All
        }

        public DMSecurity(string connectionString)
        {
        }

        /// <summary>
        /// Makes the stored API roles the built-in roles.
        /// </summary>
        public void CheckStaticRoleConfiguration(SDBConnection connection)
        {
            var roles = Enum.GetNames(typeof(BuildInRoles)).ToList();
            if (!StoreList.Read<string>("ApiRoles").SequenceEqual(roles))
            {
                Store.Write("ApiRoles", roles);
            }
        }

        public void fillDataSetWithAdminProfiles(ref DataSetSecurity dataSet)
        {
            Fill(dataSet, StoreList.Read<AdminProfile>(AdminProfile.StoreKey), SubtableNames.All);
        }

        public void fillDataSetByName(ref DataSetSecurity dataSet, string name, SubtableNames subtables)
        {
            Fill(dataSet, StoreList.Read<AdminProfile>(AdminProfile.StoreKey).Where(x => x.Name == name), subtables);
        }

        private static void Fill(DataSetSecurity dataSet, IEnumerable<AdminProfile> profiles, SubtableNames subtables)
        {
            foreach (var profile in profiles)
            {
                dataSet.AdminProfiles.AddRow("AdminProfileID", profile.AdminProfileID, "Name", profile.Name, "bHidden", profile.Hidden,
                    "Type", profile.Type, "Description", profile.Description, "bSystem", profile.System, "DisplayName", profile.DisplayName,
                    "RequiredSecurityLevel", profile.RequiredSecurityLevel);
                if (subtables == SubtableNames.All)
                {
                    foreach (var entry in profile.AdminProfileEntries)
                    {
                        dataSet.AdminProfileEntries.AddRow("AdminProfileID", profile.AdminProfileID, "APIRoleName", entry.APIRoleName);
                    }
                }
            }
            dataSet.AcceptChanges();
        }

        /// <summary>
        /// Adds the named profile to the data set or changes it there to the given values and roles.
        /// </summary>
        public void SetProfile(ref DataSetSecurity dataSet, AdminProfileClass profileClass, string name, string displayName, bool hidden,
            bool system, string description, int requiredSecurityLevel, List<string> roles)
        {
            var entries = dataSet.AdminProfileEntries;
            var row = dataSet.AdminProfiles.FirstOrDefault(x => x.RowState != DataRowState.Deleted && x.Name == name)
                ?? dataSet.AdminProfiles.AddAdminProfilesRow(name, hidden, (short)profileClass, description, system, displayName, requiredSecurityLevel);
            row["Type"] = (short)profileClass;
            row["DisplayName"] = displayName;
            row["bHidden"] = hidden;
            row["bSystem"] = system;
            row["Description"] = description;
            row["RequiredSecurityLevel"] = requiredSecurityLevel;
            foreach (var entry in dataSet.AdminProfileEntries.Where(x => x.RowState != DataRowState.Deleted && x.AdminProfileID == row.AdminProfileID
                && !roles.Contains(x.APIRoleName)).ToList())
            {
                entry.Delete();
            }
            foreach (var role in roles.Where(r => !entries.Any(x => x.RowState != DataRowState.Deleted
                && x.AdminProfileID == row.AdminProfileID && x.APIRoleName == r)))
            {
                dataSet.AdminProfileEntries.AddRow("AdminProfileID", row.AdminProfileID, "APIRoleName", role);
            }
        }

        /// <summary>
        /// Stores the profiles of the data set; new ones get the next free ID.
        /// </summary>
        public void updateAdminRows(DataSetSecurity dataSet)
        {
            if (!dataSet.HasChanges())
            {
                return;
            }
            StoreList.Update<AdminProfile>(AdminProfile.StoreKey, profiles =>
            {
                foreach (var row in dataSet.AdminProfiles.Where(x => x.RowState != DataRowState.Deleted))
                {
                    var profile = profiles.Find(x => x.AdminProfileID == row.AdminProfileID);
                    if (profile == null)
                    {
                        profile = new AdminProfile { AdminProfileID = StoreList.NextId(profiles, x => x.AdminProfileID) };
                        profiles.Add(profile);
                    }
                    profile.Name = row.Name;
                    profile.DisplayName = row["DisplayName"] as string;
                    profile.Description = row["Description"] as string;
                    profile.Type = (short)row["Type"];
                    profile.Hidden = (bool)row["bHidden"];
                    profile.System = (bool)row["bSystem"];
                    profile.RequiredSecurityLevel = (int)row["RequiredSecurityLevel"];
                    profile.AdminProfileEntries = dataSet.AdminProfileEntries.Where(x => x.RowState != DataRowState.Deleted && x.AdminProfileID == row.AdminProfileID)
                        .Select(x => new AdminProfileEntry { APIRoleName = x.APIRoleName }).ToList();
                }
            });
            dataSet.AcceptChanges();
        }
    }
}
