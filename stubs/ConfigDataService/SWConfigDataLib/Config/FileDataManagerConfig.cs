// Stand-in for the CDS data library's file data configuration: where file data is kept; the
// stand-in keeps it with the file in its store.
using SWConfigDataSharedLib.Config;

namespace SWConfigDataLib.Config
{
    public class FileDataManagerConfig
    {
        public FileDataManagerConfig(SDBConnection connection)
        {
            this.Connection = connection;
        }

        public SDBConnection Connection { get; }

        public string Location => "Database";
    }
}
