// Stand-in for the CDS file operations: files and their data kept in the stand-in's store under
// "Files".
using System;
using System.IO;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataLib.Datamanager;
using SWConfigDataSharedLib.Config;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataWSLib.Server.FileDataLocations
{
    public class GenericFileOperationAdapter
    {
        public GenericFileOperationAdapter(SDBConnection connection)
        {
        }

        /// <summary>
        /// Stores the source file's content under name in the scope; an existing file of the same
        /// name, scope, category, user and group is replaced (keeping its ID) when overwrite, else it
        /// is an error. Returns the file's ID.
        /// </summary>
        public Guid AddFile(string name, FileScope scope, string category, int userId, int groupId, bool hidden, bool isPrivate,
            string description, bool system, bool readOnly, bool compressed, string culture, string sourceFileName, bool overwrite,
            int sqlCommandTimeout, bool fileDataIsCompressed, object fileDataLocation)
        {
            var data = System.IO.File.ReadAllBytes(sourceFileName);
            var file = new IpPbxFile
            {
                FileID = Guid.NewGuid(), Name = name, Scope = (int)scope, Category = category, UserID = userId, GroupID = groupId,
                Hidden = hidden, Private = isPrivate, Description = description, System = system, ReadOnly = readOnly,
                Compressed = compressed, Culture = culture, Data = data
            };
            StoreList.Update<IpPbxFile>(IpPbxFile.StoreKey, files =>
            {
                var existing = files.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && x.Scope == file.Scope
                    && x.Category == category && x.UserID == userId && x.GroupID == groupId);
                if (existing != null)
                {
                    if (!overwrite)
                    {
                        throw new SBaseException("File " + name + " already exists");
                    }
                    files.Remove(existing);
                    file.FileID = existing.FileID;
                }
                files.Add(file);
            });
            return file.FileID;
        }

        public void DeleteFileData(IpPbxFile fileData)
        {
            new SWConfigDataLib.File.DMFiles().DeleteFileData(fileData.FileID);
        }
    }
}
