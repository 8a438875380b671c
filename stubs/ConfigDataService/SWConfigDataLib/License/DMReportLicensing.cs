// Stand-in for the CDS data manager of reporting licence accounting: the accounting item list
// (one item per known feature) kept in the stand-in's store under "AccountingItems".
using System;
using System.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Controller;
using SWConfigDataSharedLib.Config;

namespace SWConfigDataLib.License
{
    public class DMReportLicensing
    {
        public DMReportLicensing(SDBConnection connection)
        {
        }

        public void CheckAccountingItemListConfiguration()
        {
            var known = FeatureListBase.AllFeatureIDs.Keys.ToList();
            var items = StoreList.Read<Guid>("AccountingItems");
            if (known.Except(items).Any())
            {
                Store.Write("AccountingItems", items.Union(known).ToList());
            }
        }
    }
}
