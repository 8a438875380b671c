// Stand-in for the CDS shared library's configuration file of the CDS service: the values it
// holds are kept in the CDS stand-in's store.
using System;
using ConfigDataService.StandIn;

namespace SWConfigDataSharedLib.Config
{
    public static class ConfigFile
    {
        /// <summary>
        /// Records the database version the installed programs expect (store key
        /// "ExpectedDatabaseVersion").
        /// </summary>
        public static void WriteExpectedDatabaseVersion(Version version)
        {
            Store.Write("ExpectedDatabaseVersion", version?.ToString());
        }
    }
}
