// Stand-in for the CDS client library's files service facade: files kept in the stand-in's store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataClientLib.SProxyObject;
using SWConfigDataWSLib.Server.FileDataLocations;

namespace SWConfigDataClientLib.Proxies.Files
{
    public enum FileScope
    {
        Global,
        User,
        Group,
        SW_FILE_SCOPE_DEFAULT = Global,
    }

    public enum PreDefinedFileCategory
    {
        Misc,
        Vendor,
        Document,
        SW_FILE_PREDEF_CAT_DOCUMENT = Document,
    }

    public class FileListPrimaryCollection : List<FileListEntry>
    {
    }

    public class FilesFacade
    {
        /// <summary>
        /// Uploads the source file into the store under name; userOrGroupId belongs to the scope.
        /// </summary>
        public FileListEntry AddIpPbxFile(string name, FileScope scope, PreDefinedFileCategory category, int userOrGroupId, bool hidden,
            bool isPrivate, string description, bool system, bool readOnly, string culture, string sourceFileName, bool overwrite, bool compressed)
        {
            var fileId = new GenericFileOperationAdapter(null).AddFile(name, (SWConfigDataLib.Datamanager.FileScope)scope, category.ToString(),
                scope == FileScope.User ? userOrGroupId : 0, scope == FileScope.Group ? userOrGroupId : 0, hidden, isPrivate, description,
                system, readOnly, compressed, culture, sourceFileName, overwrite, 0, false, null);
            return new FileListEntry { FileID = fileId };
        }

        /// <summary>
        /// The stored files of that name, scope, category and user or group; hidden ones only with
        /// includeHidden.
        /// </summary>
        public FileListPrimaryCollection GetFileList(string name, FileScope scope, PreDefinedFileCategory category, int userOrGroupId, bool includeHidden)
        {
            var list = new FileListPrimaryCollection();
            list.AddRange(StoreList.Read<IpPbxFile>(IpPbxFile.StoreKey)
                .Where(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && x.Scope == (int)scope && x.Category == category.ToString()
                    && (scope == FileScope.User ? x.UserID : scope == FileScope.Group ? x.GroupID : 0) == userOrGroupId && (includeHidden || !x.Hidden))
                .Select(x => new FileListEntry { FileID = x.FileID }));
            return list;
        }

        /// <summary>
        /// The data of the stored file.
        /// </summary>
        public byte[] GetIpPbxFileData(Guid fileId)
        {
            return StoreList.Read<IpPbxFile>(IpPbxFile.StoreKey).Find(x => x.FileID == fileId)?.Data;
        }

        public void DeleteIpPbxFile(Guid fileId)
        {
            SWConfigDataLib.File.DMFiles.DeleteFile(fileId);
        }
    }
}
