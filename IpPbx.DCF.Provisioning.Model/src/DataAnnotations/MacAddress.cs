/*
 * Holds a device MAC address with its type and optional user, checks it through data annotations,
 * and normalizes hyphen- or colon-separated hex strings into the colon form that the validation
 * accepts.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace IpPbx.DCF.Provisioning.Model.DataAnnotations
{
    public class MacAddress
    {
        public int Id { get; set; }

        /// <summary>
        /// RegularExpressionAttribute requires the whole string to match, so only six
        /// colon-separated pairs of hex digits pass; a null or empty Address is treated as valid by
        /// the attribute.
        /// </summary>
        [RegularExpression(@"(([a-f]|[0-9]|[A-F]){2}\:){5}([a-f]|[0-9]|[A-F]){2}\b",
            ErrorMessage = "Format of mac address is invalid. Only format AA:BB:CC:DD:EE:FF is supported")]

        public string Address { get; set; }

        public MacAddressType Type { get; set; }

        public int? UserId { get; set; }

        public void Validate()
        {
            var context = new ValidationContext(this);
            // Passing true checks property attributes such as the Address pattern; any failure
            // throws ValidationException before the Type check runs.
            Validator.ValidateObject(this, context, true);
            if (Type == MacAddressType.None)
            {
                throw new ValidationException("Invalid type of address");
            }
        }

        public static bool TryParseFromHexString(string mac, out string nomalizedMacAddress)
        {
            try
            {
                // Example: "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E" and then
                // "00:1A:2B:3C:4D:5E". Fewer than 12 remaining characters make Substring throw,
                // and a null mac throws too; both land in the catch and return false. Characters
                // after the twelfth are ignored.
                var hexstring = mac.Replace("-", "").Replace(":", "");

                nomalizedMacAddress = string.Format("{0}:{1}:{2}:{3}:{4}:{5}",
                    hexstring.Substring(0, 2),
                    hexstring.Substring(2, 2),
                    hexstring.Substring(4, 2),
                    hexstring.Substring(6, 2),
                    hexstring.Substring(8, 2),
                    hexstring.Substring(10, 2));

                // A throwaway instance with a non-None Type, so Validate only judges the address
                // format.
                new MacAddress
                {
                    Address = nomalizedMacAddress,
                    Type = MacAddressType.OldVelvodexConnect100
                }.Validate();

                return true;
            }
            catch (Exception)
            {
                nomalizedMacAddress = string.Empty;
                return false;
            }
        }
    }
    public enum MacAddressType
    {
        None = 0,
        OldVelvodexConnect100
    }
}
