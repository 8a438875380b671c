// Stand-in for the CDS change log: collected changes appended to the stand-in's store under
// "ChangeLog".
using System;
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Info;
using SWConfigDataSharedLib.Config;

namespace SWConfigDataWSLib.ChangeManagement.Logging
{
    public class ChangeLog
    {
        private readonly string source;
        private readonly List<ChangeInfo> changes = new List<ChangeInfo>();

        public ChangeLog(SDBConnection connection, string source)
        {
            this.source = source;
        }

        public void Add(ChangeInfo change)
        {
            this.changes.Add(change);
        }

        public void WriteChangeLog()
        {
            var lines = this.changes.ConvertAll(x => string.Format("{0:u} {1}: {2}", DateTime.Now, this.source, x));
            StoreList.Update<string>("ChangeLog", log => log.AddRange(lines));
            this.changes.Clear();
        }
    }
}
