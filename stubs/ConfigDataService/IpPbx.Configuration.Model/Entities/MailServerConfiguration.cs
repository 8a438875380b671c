// Stand-in for the CDS entity of the mail server configuration: the global configuration's mail
// columns (items CDS/GlobalConfig/MailMode, MailServer, SmtpPort, VoiceMailSenderAddress) and the
// SMTP log-in (items Server/Mail/...), read and written by the admin facade.
namespace IpPbx.Configuration.Model.Entities
{
    public enum MailMode
    {
        Off = 0,
        Smtp = 1,
    }

    public class MailServerConfiguration
    {
        public MailMode MailMode { get; set; }

        public string SmtpServer { get; set; }

        public int SmtpPort { get; set; }

        public string SenderAddress { get; set; }

        public string SmtpUserName { get; set; }

        public bool UseSmtpAuthentication { get; set; }

        public bool SmtpWithTls { get; set; }

        /// <summary>
        /// A new SMTP password, written only when NewSmtpPasswordSet.
        /// </summary>
        public string NewSmtpPassword { get; set; }

        public bool NewSmtpPasswordSet { get; set; }
    }
}
