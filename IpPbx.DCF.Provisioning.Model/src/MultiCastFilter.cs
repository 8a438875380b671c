using System;

namespace IpPbx.DCF.Provisioning.Model
{
    /// <summary>
    /// Matches a vendor and a model for e.g. multicasting tasks and thelike. 
    /// Wildcards "*" allowed for matching multiple items at once.
    /// </summary>
    public class MultiCastFilter
    {
        public MultiCastFilter()
        {
            Vendor = string.Empty;
            Model = string.Empty;
        }

        /// <summary>
        /// Vendor and Model compare case-insensitively, for example "Snom" equals "SNOM".
        /// </summary>
        public override bool Equals(object obj)
        {
            var filter = obj as MultiCastFilter;

            if (filter != null)
            {
                return string.Compare(Vendor, filter.Vendor, StringComparison.OrdinalIgnoreCase) == 0 && 
                    string.Compare(Model, filter.Model, StringComparison.OrdinalIgnoreCase) == 0;
            }

            // Any non-filter object falls back to reference equality, which is false.
            return base.Equals(obj);
        }

        /// <summary>
        /// The hash ignores case like Equals, so "Snom"/"x" and "SNOM"/"x" hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (Vendor != null && Model != null)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(Vendor + Model);
            }

            return base.GetHashCode();
        }

        public string Vendor { get; set; }
        public string Model { get; set; }
    }
}
