/*
 * One named file, with extension and raw bytes.
 */
namespace IpPbx.DCF.Provisioning.Model
{
    public class ProvisioningFile
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public byte[] Data { get; set; }
    }
}
