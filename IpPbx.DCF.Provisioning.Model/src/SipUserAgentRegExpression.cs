/*
 * Holds a SIP user-agent regex with the group numbers that capture vendor, product name, product
 * version and firmware version, and tests a user-agent string against it for a given vendor.
 */
using System;
using System.Text.RegularExpressions;

namespace IpPbx.DCF.Provisioning.Model
{
    public class SipUserAgentRegExpression
    {
        public string RegularExpression { get; set; }
        public int? VendorPosition { get; set; }
        public int? ProductNamePosition { get; set; }
        public int? ProductVersionPosition { get; set; }
        public int? FirmwareVersionPosition { get; set; }

        public bool TryParseSipUserAgentStringAndCheckVendor(string sipUserAgentString, string vendor, out SipUserAgentRegExpression expression, out string deviceTypeId)
        {
            expression = null;
            deviceTypeId = null;

            // Without the vendor group the vendor cannot be checked, and without the product group
            // there is no device type id, so both are required.
            if (!VendorPosition.HasValue) return false;
            if (!ProductNamePosition.HasValue) return false;

            // Matching ignores case. A group number past the pattern's groups gives an empty
            // value, so the vendor comparison then fails.
            var match = Regex.Match(sipUserAgentString, RegularExpression, RegexOptions.IgnoreCase);

            if (!match.Success) return false;

            // Example: pattern "^(\w+)-(\w+)" with VendorPosition 1 and ProductNamePosition 2,
            // input "abc-T42" and vendor "ABC" give deviceTypeId "T42".
            if (string.Compare(match.Groups[VendorPosition.Value].Value, vendor, StringComparison.InvariantCultureIgnoreCase) != 0) return false;

            // Returns a new instance with the same pattern and positions, not this one.
            expression = new SipUserAgentRegExpression
                {
                    RegularExpression = RegularExpression,
                    FirmwareVersionPosition = FirmwareVersionPosition,
                    ProductNamePosition = ProductNamePosition,
                    ProductVersionPosition = ProductVersionPosition,
                    VendorPosition = VendorPosition
                };

            deviceTypeId = match.Groups[ProductNamePosition.Value].Value;

            return true;
        }
    }
}
