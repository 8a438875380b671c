// Stand-in for the CDS inter-site synchronisation adapter: the sites kept in the stand-in's store
// under "Sites".
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class InterSiteSyncDataAdapter
    {
        public InterSiteSyncDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// Only one site may be the local one: every local site after the first is made remote.
        /// </summary>
        public void CheckAndRepairMultipleLocalSites()
        {
            if (StoreList.Read<Site>(Site.StoreKey).Count(x => x.IsLocal) > 1)
            {
                StoreList.Update<Site>(Site.StoreKey, sites => sites.Where(x => x.IsLocal).Skip(1).ToList().ForEach(x => x.IsLocal = false));
            }
        }
    }
}
