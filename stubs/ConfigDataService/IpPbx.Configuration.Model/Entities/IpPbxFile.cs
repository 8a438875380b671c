// Stand-in for the CDS entity of a file kept in the database (with its data), stored by the
// stand-in as a list under "Files".
using System;

namespace IpPbx.Configuration.Model.Entities
{
    public class IpPbxFile
    {
        public const string StoreKey = "Files";

        public Guid FileID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 0 global, 1 user, 2 group.
        /// </summary>
        public int Scope { get; set; }

        public string Category { get; set; }

        public int UserID { get; set; }

        public int GroupID { get; set; }

        public bool Hidden { get; set; }

        public bool Private { get; set; }

        public string Description { get; set; }

        public bool System { get; set; }

        public bool ReadOnly { get; set; }

        public bool Compressed { get; set; }

        public string Culture { get; set; }

        public byte[] Data { get; set; }
    }
}
