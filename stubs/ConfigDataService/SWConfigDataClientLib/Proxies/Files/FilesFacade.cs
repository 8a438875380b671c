// Stand-in for the CDS client library's files service facade: files kept in the stand-in's store.
using System.IO;
using SWConfigDataClientLib.SProxyObject;
using SWConfigDataWSLib.Server.FileDataLocations;

namespace SWConfigDataClientLib.Proxies.Files
{
    public enum FileScope
    {
        Global,
        User,
        Group
    }

    public enum PreDefinedFileCategory
    {
        Misc,
        Vendor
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
            return new FileListEntry { FileID = fileId, Name = name };
        }
    }
}
