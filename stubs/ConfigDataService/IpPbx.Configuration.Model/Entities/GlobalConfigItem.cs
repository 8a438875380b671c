// Stand-in for one global configuration item of the CDS (section/subsection/key and its value),
// stored by the stand-in as a list under "GlobalConfigItems".
namespace IpPbx.Configuration.Model.Entities
{
    public class GlobalConfigItem
    {
        public const string StoreKey = "GlobalConfigItems";

        public string Section { get; set; }

        public string SubSection { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// An int, string, Guid or byte[].
        /// </summary>
        public object Value { get; set; }

        public bool Is(string section, string subSection, string key)
        {
            return string.Equals(this.Section, section, System.StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.SubSection, subSection, System.StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.Key, key, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
