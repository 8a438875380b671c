using IpPbx.Configuration.Model.Entities;

namespace ConfigurationTasks
{
    public partial class MailSvcConfigTask
    {
        /// <summary>
        /// The mail mode named by the MailSendingMode parameter (its name or number, any case);
        /// false when it names none.
        /// </summary>
        private static bool MailSendingModeParameterToMailMode(string value, out MailMode mailMode)
        {
            return System.Enum.TryParse(value, true, out mailMode) && System.Enum.IsDefined(typeof(MailMode), mailMode);
        }
    }
}
