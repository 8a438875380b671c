// Stand-in for the CDS entity of the control center configuration, stored by the stand-in under
// "ControlCenterConfiguration".
namespace IpPbx.Configuration.Model.Entities
{
    public class ControlCenterConfiguration
    {
        public string BaseUrl { get; set; }

        public string PasswordResetCreateRelativePath { get; set; }

        public string PasswordResetPerformRelativePath { get; set; }
    }
}
