// Stand-in for the CDS data manager of database files: kept in the stand-in's store under
// "Files", each file's data in the file's row (so no file data is ever left without its file).
using System;
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataSharedLib.Config;

namespace SWConfigDataLib.File
{
    public class DMFiles
    {
        public DMFiles()
        {
        }

        public DMFiles(SDBConnection connection, bool adminAccess)
        {
        }

        public static void DeleteFile(Guid fileId)
        {
            StoreList.Update<IpPbxFile>(IpPbxFile.StoreKey, files => files.RemoveAll(x => x.FileID == fileId));
        }

        /// <summary>
        /// Deletes the system files of the user and group (0 for none).
        /// </summary>
        public void DeleteAllSystemFiles(int userId, int groupId)
        {
            StoreList.Update<IpPbxFile>(IpPbxFile.StoreKey, files => files.RemoveAll(x => x.System && x.UserID == userId && x.GroupID == groupId));
        }

        public List<Guid> GetAbandonedFileDataIds()
        {
            return new List<Guid>();
        }

        /// <summary>
        /// Drops the data of the file; false when the file has none.
        /// </summary>
        public bool DeleteFileData(Guid fileId)
        {
            var removed = false;
            StoreList.Update<IpPbxFile>(IpPbxFile.StoreKey, files =>
            {
                var file = files.Find(x => x.FileID == fileId && x.Data != null);
                if (file != null)
                {
                    file.Data = null;
                    removed = true;
                }
            });
            return removed;
        }
    }
}
