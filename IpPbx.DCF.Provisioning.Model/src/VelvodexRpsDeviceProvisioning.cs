/*
 * Result of the OpenVPN and redirect provisioning calls: a vendor name and the files to deliver.
 */
using System.Collections.Generic;

namespace IpPbx.DCF.Provisioning.Model
{
    public class VelvodexRpsDeviceProvisioning
    {
        public string VendorName { get; set; }
        public List<ProvisioningFile> FileList { get; set; }
    }
}
