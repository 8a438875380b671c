// Stand-in for the CDS file adapter: the files of a scope, from the stand-in's store ("Files").
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataLib.Datamanager;

namespace IpPbx.Configuration.Controller.FileAdapter
{
    public class FileDataAdapter
    {
        /// <summary>
        /// The IDs of the files of the scope (of the user or group when given).
        /// </summary>
        public HashSet<Guid> GetFileIdsFromScope(FileScope scope, int? userId, int? groupId)
        {
            return new HashSet<Guid>(StoreList.Read<IpPbxFile>(IpPbxFile.StoreKey)
                .Where(x => x.Scope == (int)scope && (userId == null || x.UserID == userId) && (groupId == null || x.GroupID == groupId))
                .Select(x => x.FileID));
        }
    }
}
