// Stand-in for the CDS client library's entry of a file list.
using System;

namespace SWConfigDataClientLib.SProxyObject
{
    public class FileListEntry
    {
        public Guid FileID { get; set; }
    }
}
