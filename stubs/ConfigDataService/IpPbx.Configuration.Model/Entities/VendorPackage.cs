// Stand-in for the CDS entity of an imported device vendor package, stored by the stand-in as a
// list under "VendorPackages".
using System;

namespace IpPbx.Configuration.Model.Entities
{
    public enum VendorPackageState
    {
        Inactive,
        Active,
        Deleted
    }

    public class VendorPackage
    {
        public const string StoreKey = "VendorPackages";

        public string PackageId { get; set; }

        public string Version { get; set; }

        public string VendorName { get; set; }

        public VendorPackageState State { get; set; }

        public Guid FileID { get; set; }
    }
}
