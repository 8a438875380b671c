// Stand-in for the CDS data manager of feature profiles: kept in the stand-in's store under
// "FeatureProfiles", the list of known features under "FeatureList".
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Controller;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataSharedLib.Config;

namespace SWConfigDataLib.Datamanager
{
    public class DMFeatureProfiles
    {
        public enum SubtableNames
        {
            None,
            All
        }

        public DMFeatureProfiles()
        {
        }

        public DMFeatureProfiles(string connectionString)
        {
        }

        public DMFeatureProfiles(SDBConnection connection)
        {
        }

        /// <summary>
        /// Makes the stored feature list the list of known features.
        /// </summary>
        public void CheckFeatureListConfiguration(SDBConnection connection)
        {
            var known = FeatureListBase.AllFeatureIDs.Keys.ToList();
            var stored = StoreList.Read<Guid>("FeatureList");
            if (!stored.SequenceEqual(known))
            {
                Store.Write("FeatureList", known);
            }
        }

        public void fillDataSetAll(ref DataSetFeatureProfile dataSet, SubtableNames subtables)
        {
            Fill(dataSet, StoreList.Read<FeatureProfile>(FeatureProfile.StoreKey), subtables);
        }

        public void fillDataSetByFeatureProfileID(ref DataSetFeatureProfile dataSet, int featureProfileId, SubtableNames subtables)
        {
            Fill(dataSet, StoreList.Read<FeatureProfile>(FeatureProfile.StoreKey).Where(x => x.FeatureProfileID == featureProfileId), subtables);
        }

        public void fillDataSetByFeatureProfileName(ref DataSetFeatureProfile dataSet, string name, SubtableNames subtables)
        {
            Fill(dataSet, StoreList.Read<FeatureProfile>(FeatureProfile.StoreKey).Where(x => x.Name == name), subtables);
        }

        private static void Fill(DataSetFeatureProfile dataSet, IEnumerable<FeatureProfile> profiles, SubtableNames subtables)
        {
            foreach (var profile in profiles)
            {
                dataSet.FeatureProfile.AddRow("FeatureProfileID", profile.FeatureProfileID, "Name", profile.Name,
                    "DisplayName", profile.DisplayName, "Description", profile.Description);
                if (subtables == SubtableNames.All)
                {
                    foreach (var feature in profile.FeatureIDs)
                    {
                        dataSet.FeatureProfileEntry.AddRow("FeatureProfileID", profile.FeatureProfileID, "FeatureID", feature);
                    }
                }
            }
            dataSet.AcceptChanges();
        }

        /// <summary>
        /// Adds the named profile to the data set or changes it there to the given values and features.
        /// </summary>
        public void SetProfile(ref DataSetFeatureProfile dataSet, string name, string displayName, string description, List<Guid> features)
        {
            var entries = dataSet.FeatureProfileEntry;
            var row = dataSet.FeatureProfile.FirstOrDefault(x => x.Name == name)
                ?? dataSet.FeatureProfile.AddRow("Name", name);
            row["DisplayName"] = displayName;
            row["Description"] = description;
            foreach (var entry in dataSet.FeatureProfileEntry.Where(x => x.FeatureProfileID == row.FeatureProfileID && !features.Contains(x.FeatureID)).ToList())
            {
                entry.Delete();
            }
            foreach (var feature in features.Where(f => !entries.Any(x => x.RowState != DataRowState.Deleted
                && x.FeatureProfileID == row.FeatureProfileID && x.FeatureID == f)))
            {
                dataSet.FeatureProfileEntry.AddRow("FeatureProfileID", row.FeatureProfileID, "FeatureID", feature);
            }
        }

        /// <summary>
        /// Stores the changed profiles of the data set; new ones get the next free ID.
        /// </summary>
        public void updateDataSet(DataSetFeatureProfile dataSet)
        {
            if (!dataSet.HasChanges())
            {
                return;
            }
            StoreList.Update<FeatureProfile>(FeatureProfile.StoreKey, profiles =>
            {
                foreach (var row in dataSet.FeatureProfile.Where(x => x.RowState != DataRowState.Deleted))
                {
                    var profile = profiles.Find(x => x.FeatureProfileID == row.FeatureProfileID);
                    if (profile == null)
                    {
                        profile = new FeatureProfile { FeatureProfileID = StoreList.NextId(profiles, x => x.FeatureProfileID) };
                        profiles.Add(profile);
                    }
                    profile.Name = row.Name;
                    profile.DisplayName = row["DisplayName"] as string;
                    profile.Description = row["Description"] as string;
                    profile.FeatureIDs = dataSet.FeatureProfileEntry.Where(x => x.RowState != DataRowState.Deleted && x.FeatureProfileID == row.FeatureProfileID)
                        .Select(x => x.FeatureID).ToList();
                }
            });
            dataSet.AcceptChanges();
        }
    }
}
