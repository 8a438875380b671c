// Stand-in for the CDS change information that data adapters hand to a change callback.
namespace IpPbx.Configuration.Model.Info
{
    public class ChangeInfo
    {
        public string Table { get; set; }

        public string Key { get; set; }

        public string Operation { get; set; }

        public override string ToString()
        {
            return this.Operation + " " + this.Table + " " + this.Key;
        }
    }
}
