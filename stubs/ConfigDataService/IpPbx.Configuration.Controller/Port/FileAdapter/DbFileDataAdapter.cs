// Stand-in for the CDS port to file data kept in the database (the stand-in's store, "Files").
using System;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace IpPbx.Configuration.Controller.Port.FileAdapter
{
    public class DbFileDataAdapter
    {
        /// <summary>
        /// The file with its data, null when there is none.
        /// </summary>
        public IpPbxFile GetFileDataInformation(Guid fileId)
        {
            return StoreList.Read<IpPbxFile>(IpPbxFile.StoreKey).Find(x => x.FileID == fileId);
        }
    }
}
