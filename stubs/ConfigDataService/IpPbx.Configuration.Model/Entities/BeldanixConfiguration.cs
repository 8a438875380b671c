// Stand-in for the CDS entity of the Beldanix (connectivity) configuration of a server profile,
// stored by the stand-in under "BeldanixConfiguration/<profile>".
namespace IpPbx.Configuration.Model.Entities
{
    public enum BeldanixServerNameMode
    {
        None,
        Manual,
        Ip
    }

    public enum BeldanixCertificateMode
    {
        LetsEncrypt,
        CERTobtain,
        Manual,
        SelfSigned,
        Auto
    }

    public class BeldanixConfiguration
    {
        public string ServerName { get; set; }

        public BeldanixServerNameMode ServerNameMode { get; set; }

        public BeldanixCertificateMode TlsCertificateMode { get; set; }

        public string PublicIpAddress { get; set; }

        public string LetsEncryptEmail { get; set; }
    }
}
