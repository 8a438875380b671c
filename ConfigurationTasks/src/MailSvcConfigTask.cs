/*
 * Configures the installed email service in three steps: its mail sending settings in the
 * configuration store, its TLS certificate, and, in PowerCloud mode, a firewall port. DoWork stops
 * early when the IpPbx.EMailSrv service is not installed, then connects with the server name
 * parameter and empty credentials and runs the steps in order. SetEMailSendingParameters merges
 * setup parameters into the stored MailServerConfiguration and writes it back.
 * SetEmailServiceCertificate takes the certificate bound to port 9100, grants the service access
 * to its private key and writes its thumbprint into the service's XML config file. Certificate
 * errors are only logged, while exceptions from the connection and the other two steps leave
 * DoWork.
 */
using System;
using System.Diagnostics;
using System.Xml;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.Admin;
using System.Security.Cryptography.X509Certificates;
using SWConfigDataSharedLib.Config;
using SWConfigDataSharedLib.Exceptions;

namespace ConfigurationTasks
{
    [ConfigurationTask]
    public partial class MailSvcConfigTask : IpPbxBaseConfigurationTask
    {
        protected override void DoWork()
        {
            LogMessage(TraceEventType.Information, "starting");

            if (!IpPbxServices.IsInstalled("IpPbx.EMailSrv"))
            {
                LogMessage(TraceEventType.Information, "{0} is not installed, skipping this task.", "IpPbx.EMailSrv");
                return;
            }

            // Connection failures are not caught here, so they end the task before any step runs.
            LibManager libManager = UtilityMethods.GetDefaultLibManager(
                (string)Parameters["IpPbxServerName"], 
                "", "");

            // mail sending parameters
            SetEMailSendingParameters(libManager);

            // configure certificate for pop3 service
            SetEmailServiceCertificate();

            // add email service full trust service access rule to firewall
            AddEmailServiceFirewallException();

            LogMessage(TraceEventType.Information, "finished");
        }

        private void SetEmailServiceCertificate()
        {
            try
            {
                LogMessage(TraceEventType.Information, "Looking for the SSL certificate configured one port 9100");

                Guid appId;
                string errorMessage;
                // Looks up the certificate bound to port 9100; appId is not used afterwards, and
                // errorMessage explains a null result.
                var cert = HttpConfig.GetSslCertificate(9100, out appId, out errorMessage);

                if (cert == null)
                {
                    LogMessage(TraceEventType.Error, "No SSL certificate found for port 9100: {0}", errorMessage);
                    return;
                }

                LogMessage(TraceEventType.Information, "SSL certificate found for port 9100, thumbprint: {0}", cert.Thumbprint);

              

                // set access to certificate to IpPbx.EmailSrv
                var utility = new Utilities();
                // Gives the IpPbx.EMailSrv service access to the certificate's private key,
                // located by its thumbprint.
                utility.GrantServerCertificateAccess("IpPbx.EMailSrv", cert.Thumbprint);

                LogMessage(TraceEventType.Information, "Access to the private key of the certificate set successfully");

                // find the email service config file
                // pick msi license guid from IpPbxServiceFeatureEmailSrv.xml
                var findResult = NativeMethods.MsiLocateComponent("{E35F7D6A-9D60-4D9F-9A91-48197B009208}");
                // The component must be installed locally; any other state leaves the path empty,
                // and the step stops below.
                var emailSvcConfigFilePath = findResult.State == NativeMethods.InstallState.Local ? findResult.Location : string.Empty;

                LogMessage(TraceEventType.Verbose, "msi locate result: state: {0}, location: {1}", findResult.State, findResult.Location);

                if (string.IsNullOrEmpty(emailSvcConfigFilePath))
                {
                    LogMessage(TraceEventType.Error,
                        "Cannot find the path to the config file of the email service. Cannot configure certificate thumbprint.");
                    return;
                }

                LogMessage(TraceEventType.Information, "Email service config file path: {0}, configuring the thumbprint", emailSvcConfigFilePath);

                var emailSvcConfigDoc = new XmlDocument();
                emailSvcConfigDoc.Load(emailSvcConfigFilePath);

                // The XPath expects a CertificateThumbprint element directly under the root
                // configuration element; if it is missing, the step stops without saving.
                var thumbPrintNode = emailSvcConfigDoc.SelectSingleNode(@"//configuration/CertificateThumbprint");

                if (thumbPrintNode == null)
                {
                    LogMessage(TraceEventType.Error, @"Failed to find the CertificateThumbprint node, xPath //configuration/CertificateThumbprint");
                    return;
                }

                LogMessage(TraceEventType.Information, "The thumbprint node was found, writing thumbprint {0}", cert.Thumbprint);

                // A null thumbprint is written as an empty element instead of failing.
                thumbPrintNode.InnerText = cert.Thumbprint ?? string.Empty;

                // Saving overwrites the config file in place; any earlier return leaves the file
                // unchanged.
                emailSvcConfigDoc.Save(emailSvcConfigFilePath);

                LogMessage(TraceEventType.Information, "Thumbprint {0} written successfully to the email service config file", cert.Thumbprint);

            }
            catch (Exception ex)
            {
                LogException(TraceEventType.Error, ex, "Failed to configure the certificate of the email service: {0}", ex.Message);
            }


           
        }

        /// <summary>
        /// Loads the stored mail server settings, or a new object when none exist, and overlays
        /// each setup parameter that is present and non-empty. It saves the result with
        /// PutMailServerConfiguration, so absent or empty parameters keep their stored values.
        /// </summary>
        private void SetEMailSendingParameters(LibManager libManager)
        {
            LogMessage(TraceEventType.Information, "Set mail sending parameter");

            AdminFacade facade = libManager.GetAdminFacade();
            MailServerConfiguration mailServerConfig =
                facade.GetMailServerConfiguration() ?? new MailServerConfiguration();

            if (IsParameterPresent("MailSendingMode") && !String.IsNullOrEmpty((string)Parameters["MailSendingMode"]))
            {
                // parse mailsendingmode to mailmode
                MailMode mailMode;
                // A mode that cannot be parsed falls back to Off instead of keeping the stored
                // mode.
                if (MailSendingModeParameterToMailMode((string)Parameters["MailSendingMode"], out mailMode))
                {
                    mailServerConfig.MailMode = mailMode;
                }
                else
                {
                    LogMessage(TraceEventType.Warning, "Could not parse MailSendingMode '{0}'. Using 'Off'", (string)Parameters["MailSendingMode"]);
                    mailServerConfig.MailMode = MailMode.Off;
                }

                LogMessage(TraceEventType.Information, $"MailMode={mailServerConfig.MailMode}");
            }

            if (IsParameterPresent("SMTPServerName") && !String.IsNullOrEmpty((string)Parameters["SMTPServerName"]))
            {
                mailServerConfig.SmtpServer = (string)Parameters["SMTPServerName"];

                LogMessage(TraceEventType.Information, "SmtpServer=" + mailServerConfig.SmtpServer);
            }

            if (IsParameterPresent("SmtpPort") && !String.IsNullOrEmpty((string)Parameters["SMTPPort"]))
            {
                // Example: "587" gives port 587; non-numeric text or a value above 65535 makes
                // ushort.Parse throw, and nothing here catches it, so nothing is saved.
                mailServerConfig.SmtpPort = ushort.Parse((string)Parameters["SMTPPort"]);

                LogMessage(TraceEventType.Information, $"SmtpPort={mailServerConfig.SmtpPort}");
            }
            if (IsParameterPresent("SMTPServerFromAddress") && !String.IsNullOrEmpty((string)Parameters["SMTPServerFromAddress"]))
            {
                mailServerConfig.SenderAddress = (string)Parameters["SMTPServerFromAddress"];

                LogMessage(TraceEventType.Information, "SMTPServerFromAddress=" + mailServerConfig.SenderAddress);
            }
            if (IsParameterPresent("SMTPServerAuthenticationUser") && !String.IsNullOrEmpty((string)Parameters["SMTPServerAuthenticationUser"]))
            {
                mailServerConfig.SmtpUserName = (string)Parameters["SMTPServerAuthenticationUser"];

                LogMessage(TraceEventType.Information, "SMTPServerAuthenticationUser=" + mailServerConfig.SmtpUserName);
            }
            if (IsParameterPresent("SMTPServerAuthenticationPassword") && !String.IsNullOrEmpty((string)Parameters["SMTPServerAuthenticationPassword"]))
            {
                mailServerConfig.NewSmtpPassword = (string)Parameters["SMTPServerAuthenticationPassword"];
                mailServerConfig.NewSmtpPasswordSet = true;

                LogMessage(TraceEventType.Information, "SMTPServerAuthenticationPassword=***");
            }

            // Unlike the other fields, this is recomputed on every run. It is true only when the
            // password parameter exists and the user name, stored or newly set, is not blank.
            // Example: no password parameter with a stored user name gives false.
            mailServerConfig.UseSmtpAuthentication = IsParameterPresent("SMTPServerAuthenticationPassword") &&
                !string.IsNullOrWhiteSpace(mailServerConfig.SmtpUserName);

            LogMessage(TraceEventType.Information, $"UseSmtpAuthentication={mailServerConfig.UseSmtpAuthentication}");

            if (IsParameterPresent("SMTPUseTls") && !String.IsNullOrEmpty((string)Parameters["SMTPUseTls"]))
            {
                // Boolean.Parse accepts only true or false in any letter case, so other text
                // throws and ends the task before saving.
                mailServerConfig.SmtpWithTls = Boolean.Parse((string)Parameters["SMTPUseTls"]);

                LogMessage(TraceEventType.Information, $"SMTPUseTls={mailServerConfig.SmtpWithTls}");
            }

            // All changes reach the store only here, in one write.
            facade.PutMailServerConfiguration(mailServerConfig);
        }

        /// <summary>
        /// Opens port 9202 for IpPbx.EmailSrv only when IsPowerCloudMode is true; otherwise it just
        /// logs and returns.
        /// </summary>
        private void AddEmailServiceFirewallException()
        {
            if (!IsPowerCloudMode)
            {
                LogMessage(TraceEventType.Information,
                    "Skipping the addition of mail service firewall exception, because we're NOT in VelvodexOn mode");
                return;
            }


            LogMessage(TraceEventType.Information, "Add mail service firewall exception, because we're in VelvodexOn mode");

            var utility = new Utilities();
            utility.AddFirewallPortException("IpPbx.EmailSrv", "9202");
        }

    }
}
