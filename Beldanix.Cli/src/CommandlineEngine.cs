/*
 * Maps each command-line verb to a sequence of engine calls and turns the outcome into a process
 * exit code: 0 on success, 3 on any failure. The constructor builds a DryIoc container of
 * singleton adapters and engine commands, and each verb resolves what it needs from it as it goes.
 * Verbs that use the external DNS or automatic certificates first pass shared checks for online
 * licensing and automatic mode. Configuration verbs clear the scheduled tasks before they write
 * new settings. Every engine call gets a null progress reporter and the token of the one
 * cancellation source this instance owns.
 */
namespace Beldanix.Cli
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;
    using DryIoc;
    using FluentResults;
    using Beldanix.Adapter.CDSAccess;
    using Beldanix.Adapter.CDSAccess.Interfaces;
    using Beldanix.Adapter.CertificateGenerator;
    using Beldanix.Adapter.CertProvisioning;
    using Beldanix.Adapter.Windows;
    using Beldanix.Contracts.Interfaces;
    using Beldanix.Contracts.Models;
    using Beldanix.Engine;
    using Beldanix.Utility;
    using Serilog;

    internal class CommandlineEngine : IDisposable
    {
        /// <summary>
        /// The verb methods return only these two codes; every failure path, including a declined
        /// confirmation, maps to 3.
        /// </summary>
        private const int CommandSucceededExitCode = 0;
        private const int CommandFailedExitCode = 3;
        /// <summary>
        /// These keys let five implementations of the same provisioning interface be registered
        /// side by side, so a resolve can pick one of them by key.
        /// </summary>
        private const string serviceKeyPhonebook = "GlobalPhonebook";
        private const string serviceKeyCds = "CDS";
        private const string serviceKeyMgmtApi = "MgmtApi";
        private const string serviceKeyScc = "SCC";
        private const string serviceKeyEmailService = "EmailService";

        /// <summary>
        /// One source per engine instance. Its token is passed to every engine and adapter call
        /// made by the verbs.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Container container;
        /// <summary>
        /// This is the class logger with the property EventLog set to true, so sinks that match
        /// that property can route these events on their own. It is used only for the CDS
        /// preparation error.
        /// </summary>
        private readonly ILogger eventLogger;
        private readonly ILogger logger;

        /// <summary>
        /// The composition root: registers every service the verbs resolve and what those need. The
        /// one CDS connection is prepared here with the Windows account running the tool; a failed
        /// preparation is logged and shows again in the verb that needs the CDS.
        /// </summary>
        public CommandlineEngine()
        {
            this.logger = Log.ForContext<CommandlineEngine>();
            // It is derived from the class logger, so it keeps CommandlineEngine as its source
            // context.
            this.eventLogger = this.logger.ForContext("EventLog", true);
            this.cancellationTokenSource = new CancellationTokenSource();
            this.container = new Container();

            // The access object is built and prepared before the container exists, so that its
            // result can be checked here. The same prepared object is then registered as an
            // instance.
            var libManagerAccess = new LibManagerAccess(Log.Logger);
            Result prepareResult = libManagerAccess.PrepareTrusted();
            if (prepareResult.IsFailed)
            {
                // A failed preparation does not stop construction. Only the first error message is
                // logged, and it is null when the error list is empty.
                this.eventLogger.Error("Could not connect to CDS: {ErrorMessage}", prepareResult.Errors.FirstOrDefault()?.Message);
            }

            // The global Serilog logger is registered as an instance, so constructors that take an
            // ILogger all receive it.
            this.container.RegisterInstance<ILogger>(Log.Logger);
            this.container.RegisterInstance<ILibManagerAccess>(libManagerAccess);
            // With Reuse.Singleton each service is created on its first resolve and shared by
            // every later resolve in this container. A verb that resolves the same interface twice
            // therefore talks to one object.
            this.container.Register<IAppSettings, AppSettingsCli>(Reuse.Singleton);
            this.container.Register<IWindowsApi, WindowsApi>(Reuse.Singleton);
            this.container.Register<IBeldanixTaskScheduler, BeldanixTaskScheduler>(Reuse.Singleton);

            this.container.Register<IBeldanixConfiguration, BeldanixConfigurationAdapter>(Reuse.Singleton);
            this.container.Register<IBeldanixVelvodexOnDns, BeldanixVelvodexOnDnsAdapter>(Reuse.Singleton);
            this.container.Register<ICdsNotification, CdsNotification>(Reuse.Singleton);
            this.container.Register<IBeldanixCertificateGenerator, WinAcme>(Reuse.Singleton);

            // These five implementations share the interface and differ only by key. A resolve of
            // the interface without a key cannot pick one of them.
            this.container.Register<ICertificateProvisioning, CertificateProvisioningGlobalPhonebook>(Reuse.Singleton, serviceKey: serviceKeyPhonebook);
            this.container.Register<ICertificateProvisioning, CertificateProvisioningCDS>(Reuse.Singleton, serviceKey: serviceKeyCds);
            this.container.Register<ICertificateProvisioning, CertificateProvisioningMgmtApi>(Reuse.Singleton, serviceKey: serviceKeyMgmtApi);
            this.container.Register<ICertificateProvisioning, CertificateProvisioningSCC>(Reuse.Singleton, serviceKey: serviceKeyScc);
            this.container.Register<ICertificateProvisioning, CertificateProvisioningEmailService>(Reuse.Singleton, serviceKey: serviceKeyEmailService);
            // The engine commands that the verbs resolve come after the adapters they are built
            // from.
            this.container.Register<ICertificateProvisioningProvider, CertificateProvisioningProvider>(Reuse.Singleton);

            this.container.Register<IBeldanixEngineGetConfigurationCommand, BeldanixEngineGetConfigurationCommand>(Reuse.Singleton);
            this.container.Register<IBeldanixEngineSetConfigurationCommand, BeldanixEngineSetConfigurationCommand>(Reuse.Singleton);
            this.container.Register<IBeldanixEngineTaskCommand, BeldanixEngineTaskCommand>(Reuse.Singleton);
            this.container.Register<IBeldanixEngineVelvodexOnDnsCommand, BeldanixEngineVelvodexOnDnsCommand>(Reuse.Singleton);
            this.container.Register<IBeldanixEngineRemoteConnectorCommand, BeldanixEngineRemoteConnectorCommand>(Reuse.Singleton);
            this.container.Register<IBeldanixCertificateCommand, BeldanixEngineCertificateCommand>(Reuse.Singleton);
        }

        /// <summary>
        /// The container is disposed first; DryIoc then disposes the disposable singletons it
        /// created. The cancellation source is disposed after it.
        /// </summary>
        public void Dispose()
        {
            this.container?.Dispose();
            this.cancellationTokenSource?.Dispose();
        }

        public async Task<int> CreateInstallCertificateCommand(FileInfo certificateFile, SecureString securePassword)
        {
            // Only the full path is logged. A null file would throw here before the engine is
            // reached.
            this.logger.Verbose("File: {FullName}", certificateFile.FullName);

            // The password is handed on unchanged as a SecureString, with no progress reporter.
            Result<CertificateInfo> result = await this.container
                .Resolve<IBeldanixCertificateCommand>()
                .InstallCertificateAsync(certificateFile, securePassword, null, this.cancellationTokenSource.Token);

            if (result.IsSuccess)
            {
                return CommandSucceededExitCode;
            }

            // Only the first error message is logged. FirstOrDefault yields null for an empty
            // error list, and the template then receives null.
            this.logger.Error("Failed with: {ErrorMessage}", result.Errors.FirstOrDefault()?.Message);
            return CommandFailedExitCode;
        }

        public async Task<int> CreateShowConfigurationCommand()
        {
            this.logger.Verbose("Show Configuration Command");

            Result<BeldanixConfiguration> resultConfigInfo = await this.container
                .Resolve<IBeldanixEngineGetConfigurationCommand>()
                .GetConfigurationAsync(null, this.cancellationTokenSource.Token);

            // Nothing is logged here on failure; any message comes from the engine command.
            if (resultConfigInfo.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // This is a Serilog message template: the names in braces are filled in order from the
            // arguments that follow.
            this.logger.Information(
                "BELDANIX configuration:\n" +
                "Servername Mode:              {ServernameMode}\n" +
                "Servername:                   {Servername}\n" +
                "Public IP Address:            {PublicIpAddress}\n" +
                "TLS Certificate Mode:         {TlsCertificateMode}",
                resultConfigInfo.Value.ServernameMode,
                resultConfigInfo.Value.Servername,
                resultConfigInfo.Value.PublicIpAddress,
                resultConfigInfo.Value.TlsCertificateMode);

            // The connector settings are read only after the first block was logged. A failure
            // here still returns 3, even though the configuration has already been printed.
            Result<RemoteConnectorInfo> resultRemoteConnectorInfo = await this.container
                .Resolve<IBeldanixEngineGetConfigurationCommand>()
                .GetRemoteConnectorInfoAsync(null, this.cancellationTokenSource.Token);

            if (resultRemoteConnectorInfo.IsFailed)
            {
                return CommandFailedExitCode;
            }

            this.logger.Information(
                "RemoteConnector configuration:\n" +
                "Enable Remote Access:         {Enabled}\n" +
                "Authentication Server:        {AuthHost}:{AuthPort}\n" +
                "RemoteConnector Server:       {ConnHost}:{ConnPort}",
                resultRemoteConnectorInfo.Value.EnableRemoteAccess,
                resultRemoteConnectorInfo.Value.AuthenticationEndpointHost,
                resultRemoteConnectorInfo.Value.AuthenticationEndpointPort,
                resultRemoteConnectorInfo.Value.ConnectorEndpointHost,
                resultRemoteConnectorInfo.Value.ConnectorEndpointPort);

            return CommandSucceededExitCode;
        }

        public async Task<int> CreateShowCertificateCommand()
        {
            this.logger.Verbose("Show Certificate Command");

            Result<CertificateInfo> resultCertificateInfo = await this.container
                .Resolve<IBeldanixEngineGetConfigurationCommand>()
                .GetCertificateInfoAsync(null, this.cancellationTokenSource.Token);

            if (resultCertificateInfo.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // Each entry is formatted as "Key: Value", using ToString on the value. For example,
            // two entries give two lines joined by Environment.NewLine; an empty collection gives
            // an empty string, so the message ends with the header line.
            IEnumerable<string> query = resultCertificateInfo.Value.InstallationStates.Select(keyValuePair => keyValuePair.Key + ": " + keyValuePair.Value.ToString());

            string install = string.Join(Environment.NewLine, query);

            // The joined states are appended to the template text itself, not passed as a template
            // argument.
            this.logger.Information(
                "TLS Certificate:\n" +
                "Name:        {Name}\n" +
                "Issuer:      {Issuer}\n" +
                "Thumbprint:  {Thumbprint}\n" +
                "Valid until: {ValidUntil}\n" +
                "Installation states:\n" + install,
                resultCertificateInfo.Value.Name,
                resultCertificateInfo.Value.Issuer,
                resultCertificateInfo.Value.Thumbprint,
                resultCertificateInfo.Value.ValidUntil);

            return CommandSucceededExitCode;
        }

        public async Task<int> CreateDnsChallengeAddCommand(string token)
        {
            // Licensing is checked first. IsOnlineLicenseMode logs its own reason, so this verb
            // returns without a message of its own.
            if (!await this.IsOnlineLicenseMode())
            {
                return CommandFailedExitCode;
            }

            // Both the servername mode and the TLS mode must be Automatic. The helper logs only
            // when the configuration cannot be read, so the mismatch message is written here. On a
            // read failure both messages appear.
            if (!await this.IsCertificateModeAutomatic())
            {
                this.logger.Information("For this command the automatic mode must be used.");
                return CommandFailedExitCode;
            }

            // The token is passed through without any check in this class.
            Result result = await this.container
                .Resolve<IBeldanixEngineVelvodexOnDnsCommand>()
                .AddDnsChallengeAsync(token, null, this.cancellationTokenSource.Token);

            return result.IsFailed ? CommandFailedExitCode : CommandSucceededExitCode;
        }

        public async Task<int> CreateDnsChallengeRemoveCommand()
        {
            // These are the same two checks, in the same order, as the verb that adds a DNS
            // challenge.
            if (!await this.IsOnlineLicenseMode())
            {
                return CommandFailedExitCode;
            }

            if (!await this.IsCertificateModeAutomatic())
            {
                this.logger.Information("For this command the automatic mode must be used.");
                return CommandFailedExitCode;
            }

            Result result = await this.container
                .Resolve<IBeldanixEngineVelvodexOnDnsCommand>()
                .RemoveDnsChallengeAsync(null, this.cancellationTokenSource.Token);

            return result.IsFailed ? CommandFailedExitCode : CommandSucceededExitCode;
        }

        public async Task<int> CreateVelvodexOnDnsUpdateCommand()
        {
            if (!await this.IsOnlineLicenseMode())
            {
                return CommandFailedExitCode;
            }

            if (!await this.IsCertificateModeAutomatic())
            {
                this.logger.Information("For this command the automatic mode must be used.");
                return CommandFailedExitCode;
            }

            // The DNS update returns the registration it made. Its servername and address are
            // stored in the next step.
            Result<DnsRegistration> result = await this.container
                .Resolve<IBeldanixEngineVelvodexOnDnsCommand>()
                .UpdateDnsAsync(null, this.cancellationTokenSource.Token);

            if (result.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // This writes the returned values back so the stored configuration matches the DNS
            // record. If only this step fails, the DNS has already changed and the verb still
            // returns 3.
            Result resultUpdateDnsInfo = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetDnsInfoAsync(result.Value.Servername, result.Value.PublicIpAddress, null, this.cancellationTokenSource.Token);

            return resultUpdateDnsInfo.IsFailed ? CommandFailedExitCode : CommandSucceededExitCode;
        }

        public async Task<int> CreateRenewLetsEncryptCommand()
        {
            // Renewal uses the same licensing and automatic-mode checks as the DNS verbs.
            if (!await this.IsOnlineLicenseMode())
            {
                return CommandFailedExitCode;
            }

            if (!await this.IsCertificateModeAutomatic())
            {
                this.logger.Information("For this command the automatic mode must be used.");
                return CommandFailedExitCode;
            }

            Result result = await this.container
                .Resolve<IBeldanixCertificateCommand>()
                .RenewCertificateAsync(null, this.cancellationTokenSource.Token);

            return result.IsFailed ? CommandFailedExitCode : CommandSucceededExitCode;
        }

        public async Task<int> CreateResetCommand(bool skipConfirmation)
        {
            this.logger.Verbose("CreateResetCommand");

            // skipConfirmation bypasses the prompt. A declined prompt returns 3, the same code as
            // a real failure.
            if (!skipConfirmation && !this.ConfirmationRequest("Are you sure you want to reset your certificate configuration?"))
            {
                return CommandFailedExitCode;
            }

            // The tasks are removed first, so a failure here returns before any configuration is
            // touched.
            Result resultRemoveTask = await this.RemoveScheduledTasks();
            if (resultRemoveTask.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // The servername and address are read now, because the configuration is removed next
            // and the closing message still names both values.
            Result<BeldanixConfiguration> resultBeldanixConfiguration = await this.container
                .Resolve<IBeldanixEngineGetConfigurationCommand>()
                .GetConfigurationAsync(null, this.cancellationTokenSource.Token);

            if (resultBeldanixConfiguration.IsFailed)
            {
                return CommandFailedExitCode;
            }

            var fqdn = resultBeldanixConfiguration.Value.Servername;
            var ipAddress = resultBeldanixConfiguration.Value.PublicIpAddress;

            Result resultRemoveConfiguration = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .RemoveBeldanixConfigurationAsync(null, this.cancellationTokenSource.Token);

            if (resultRemoveConfiguration.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // Failures in this step and the next are logged but do not change the exit code. Once
            // the configuration has been removed, reset returns 0.
            Result resultRemoveCertificate = await this.container
                .Resolve<IBeldanixCertificateCommand>()
                .RemoveCertificateAsync(null, this.cancellationTokenSource.Token);

            if (resultRemoveCertificate.IsFailed)
            {
                this.logger.Error("Cleaning up certificate configuration failed due to misconfiguration but continue anyway.");
            }

            // New self-signed certificates are generated after the configured certificate is
            // removed.
            Result resultGenerateCertificate = await this.container
                .Resolve<IBeldanixEngineRemoteConnectorCommand>()
                .GenerateCdsSelfSignedCertificatesAsync(null, this.cancellationTokenSource.Token);

            if (resultGenerateCertificate.IsFailed)
            {
                this.logger.Error("Could not generate self-signed certificate but continue.");
            }

            // Reset never touches the DNS registration. The binding stays until the unregister
            // verb removes it.
            this.logger.Information(
                "DNS registration will not be deleted from VelvodexON DNS. FQDN {Fqdn} is still bound to public IP address {IpAddress}. To remove binding, please use the unregister command.",
                fqdn,
                ipAddress);

            this.logger.Information(
                "Velvodex Connectivity Setup Tool configuration successfully set to default.\n" +
                "Please run VelvodexWare Configuration Wizard. If you have installed the Velvodex Control Center, please repair the installation. " +
                "Then use the Velvodex Control Center to configure the URL where the Velvodex Control Center can be reached.");

            return CommandSucceededExitCode;
        }

        public async Task<int> CreateUnregisterCommand(bool skipConfirmation)
        {
            // The prompt comes before the licensing check, so the user is asked even when the verb
            // will then refuse.
            if (!skipConfirmation && !this.ConfirmationRequest("Are you sure you want to unregister your FQDN from VelvodexON DNS?"))
            {
                return CommandFailedExitCode;
            }

            if (!await this.IsOnlineLicenseMode())
            {
                return CommandFailedExitCode;
            }

            // This is the reverse of the other DNS verbs: it refuses while both modes are still
            // Automatic. Because the helper returns false when the configuration cannot be read, a
            // read failure is logged but does not block the removal.
            if (await this.IsCertificateModeAutomatic())
            {
                this.logger.Error("FQDN still used in automatic mode -> Can not remove registration");
                return CommandFailedExitCode;
            }

            this.logger.Information("DNS registration will be deleted from VelvodexON DNS.");

            // The DNS adapter is called directly here, not through the engine's DNS command.
            Result resultRemoveDns = await this.container
                .Resolve<IBeldanixVelvodexOnDns>()
                .RemoveDnsAsync(null, this.cancellationTokenSource.Token);

            // A failed removal is logged and the command fails.
            if (resultRemoveDns.IsFailed)
            {
                this.logger.Error("Could not remove DNS registration");
                return CommandFailedExitCode;
            }

            return CommandSucceededExitCode;
        }

        public async Task<int> CreateConfigureRemoteConnectorAccessCommand(RemoteConnectorAccessInfo remoteConnectorAccessInfo)
        {
            // The current values are read from the configuration adapter and are used only to fill
            // the parameters the caller left out.
            Result<RemoteConnectorInfo> result = await this.container
                .Resolve<IBeldanixConfiguration>()
                .GetRemoteConnectorInfoAsync(null, this.cancellationTokenSource.Token);

            if (result.IsFailed)
            {
                this.logger.Error("Get remote connector config failed");
                return CommandFailedExitCode;
            }

            // A blank host or a port of 0 in the request is replaced by the value currently
            // configured.
            RemoteConnectorAccessInfo checkedRemoteConnectorAccessInfo = this.UpdateMissingParameters(remoteConnectorAccessInfo, result.Value);

            Result resultSetAccess = await this.container
                .Resolve<IBeldanixEngineRemoteConnectorCommand>()
                .SetRemoteConnectorAccessAsync(checkedRemoteConnectorAccessInfo, null, this.cancellationTokenSource.Token);

            if (resultSetAccess.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // After the access settings are written, the self-signed certificates are generated
            // again, and the exit code follows this last step.
            Result resultGenerateCertificate = await this.container
                .Resolve<IBeldanixEngineRemoteConnectorCommand>()
                .GenerateCdsSelfSignedCertificatesAsync(null, this.cancellationTokenSource.Token);

            return resultGenerateCertificate.IsSuccess ? CommandSucceededExitCode : CommandFailedExitCode;
        }

        public async Task<int> CreateConfigureRemoteConnectorEnableCommand()
        {
            // Enable and disable are single engine calls, with no licensing or mode checks.
            Result result = await this.container
                .Resolve<IBeldanixEngineRemoteConnectorCommand>()
                .SetRemoteConnectorEnableAsync(null, this.cancellationTokenSource.Token);

            return result.IsSuccess ? CommandSucceededExitCode : CommandFailedExitCode;
        }

        public async Task<int> CreateConfigureRemoteConnectorDisableCommand()
        {
            Result result = await this.container
                .Resolve<IBeldanixEngineRemoteConnectorCommand>()
                .SetRemoteConnectorDisableAsync(null, this.cancellationTokenSource.Token);

            return result.IsSuccess ? CommandSucceededExitCode : CommandFailedExitCode;
        }

        public async Task<int> CreateConfigureAutomaticCommand(ConfigurationInfoAutomatic configurationInfo)
        {
            // Only licensing is checked. The modes are not, because this verb sets them.
            if (!await this.IsOnlineLicenseMode())
            {
                return CommandFailedExitCode;
            }

            // The existing tasks are cleared first. Each later step returns 3 at once on failure,
            // and the steps already done stay applied.
            Result removeTask = await this.RemoveScheduledTasks();

            if (removeTask.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // Order: servername mode, email address, DNS registration, stored DNS info, TLS mode,
            // scheduled tasks, certificate, then remote connector.
            Result resultServernameMode = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetServernameModeAsync(ServernameMode.Automatic, null, this.cancellationTokenSource.Token);

            if (resultServernameMode.IsFailed)
            {
                return CommandFailedExitCode;
            }

            Result resultEmail = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetLetsEncryptEmailAsync(configurationInfo.LetsEncryptEmailAddress, null, this.cancellationTokenSource.Token);

            if (resultEmail.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // The address from the input may be null or blank; it is passed to the registration
            // unchanged.
            Result<DnsRegistration> resultRegisterDns = await this.container
                .Resolve<IBeldanixEngineVelvodexOnDnsCommand>()
                .RegisterDnsAsync(configurationInfo.IpAddress, null, this.cancellationTokenSource.Token);

            if (resultRegisterDns.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // The servername comes from the registration result, not from the input. It is used
            // for the stored DNS info and for the remote connector.
            var servername = resultRegisterDns.Value.Servername;

            Result resultUpdateDnsInfo = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetDnsInfoAsync(servername, resultRegisterDns.Value.PublicIpAddress, null, this.cancellationTokenSource.Token);

            if (resultUpdateDnsInfo.IsFailed)
            {
                return CommandFailedExitCode;
            }

            Result resultSetTlsMode = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetTlsModeAsync(CertificateMode.Automatic, null, this.cancellationTokenSource.Token);

            if (resultSetTlsMode.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // The certificate renewal task is always installed in automatic mode.
            Result resultAddCertTask = await this.container
                .Resolve<IBeldanixEngineTaskCommand>()
                .InstallTaskAsync(TaskType.IpPbxLetsEncrypt, null, this.cancellationTokenSource.Token);

            if (resultAddCertTask.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // The DNS task is installed only when no address was given. With a given address, only
            // the renewal task is scheduled.
            if (string.IsNullOrWhiteSpace(configurationInfo.IpAddress))
            {
                Result resultAddDnsTask = await this.container
                    .Resolve<IBeldanixEngineTaskCommand>()
                    .InstallTaskAsync(TaskType.IpPbxVelvodexOnDns, null, this.cancellationTokenSource.Token);

                if (resultAddDnsTask.IsFailed)
                {
                    return CommandFailedExitCode;
                }
            }

            // The certificate is generated only after both modes are Automatic and the tasks
            // exist.
            Result resultCertChallenge = await this.container
                .Resolve<IBeldanixCertificateCommand>()
                .GenerateAndInstallCertificateAsync(null, this.cancellationTokenSource.Token);

            if (resultCertChallenge.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // The remote connector authentication host is pointed at the newly registered
            // servername.
            Result resultRemoteConnector = await this.UpdateRemoteConnectorConfiguration(
                servername,
                null,
                this.cancellationTokenSource.Token);

            return resultRemoteConnector.IsFailed ? CommandFailedExitCode : CommandSucceededExitCode;
        }

        public async Task<int> CreateConfigureManualCommand(ConfigurationInfoManual configurationInfo)
        {
            FileInfo certificateFile;
            // The FileInfo constructor throws for null, empty or malformed paths, and those are
            // logged here. It does not check that the file exists; that is left to the password
            // check below.
            try
            {
                certificateFile = new FileInfo(configurationInfo.CertFile);
            }
            catch (Exception ex)
            {
                this.logger.Error("ConfigureManualMode failed with message '{Ex}'", ex.Message);
                return CommandFailedExitCode;
            }

            // Any failure of this check is reported to the user as the file not being a valid
            // certificate.
            Result<bool> resultPasswordCheck = this.container
                .Resolve<IWindowsApi>()
                .IsCertificatePasswordProtected(certificateFile);

            if (resultPasswordCheck.IsFailed)
            {
                this.logger.Error("The selected file is not a valid certificate.");
                return CommandFailedExitCode;
            }

            bool passwordProtected = resultPasswordCheck.Value;
            // Password.Length counts the characters of the secure string, so an empty one means no
            // password was given. A protected file without a password stops here; an unprotected
            // file with a password goes on.
            bool passwordParameter = configurationInfo.Password.Length > 0;

            if (passwordProtected && !passwordParameter)
            {
                this.logger.Warning("Your certificate is password protected. Please add password option!");
                return CommandFailedExitCode;
            }

            // Validation runs before any change, so a rejected certificate leaves the tasks and
            // the configuration as they were.
            Result<CertificateValidationResult> resultValidationResult = this.container
                .Resolve<IWindowsApi>()
                .IsCertificateValid(certificateFile, configurationInfo.Password);

            if (!this.HandleCertificateValidationResult(resultValidationResult))
            {
                return CommandFailedExitCode;
            }

            // From here on the flow matches the automatic verb, but with Manual modes and no tasks
            // installed.
            Result removeTask = await this.RemoveScheduledTasks();

            if (removeTask.IsFailed)
            {
                return CommandFailedExitCode;
            }

            Result resultSetServernameMode = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetServernameModeAsync(ServernameMode.Manual, null, this.cancellationTokenSource.Token);

            if (resultSetServernameMode.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // Manual mode stores the servername from the input together with an empty address.
            Result resultSetDnsInfo = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetDnsInfoAsync(configurationInfo.Servername, string.Empty, null, this.cancellationTokenSource.Token);

            if (resultSetDnsInfo.IsFailed)
            {
                return CommandFailedExitCode;
            }

            Result resultSetTlsMode = await this.container
                .Resolve<IBeldanixEngineSetConfigurationCommand>()
                .SetTlsModeAsync(CertificateMode.Manual, null, this.cancellationTokenSource.Token);

            if (resultSetTlsMode.IsFailed)
            {
                return CommandFailedExitCode;
            }

            // The certificate is installed from the checked file, with the given password.
            Result<CertificateInfo> resultCertChallenge = await this.container
                .Resolve<IBeldanixCertificateCommand>()
                .InstallCertificateAsync(certificateFile, configurationInfo.Password, null, this.cancellationTokenSource.Token);

            if (resultCertChallenge.IsFailed)
            {
                return CommandFailedExitCode;
            }

            Result resultRemoteConnector = await this.UpdateRemoteConnectorConfiguration(
                configurationInfo.Servername,
                null,
                this.cancellationTokenSource.Token);

            return resultRemoteConnector.IsFailed ? CommandFailedExitCode : CommandSucceededExitCode;
        }

        private async Task<Result> UpdateRemoteConnectorConfiguration(string servername, IProgress<int> progress, CancellationToken cancellationToken)
        {
            Result<RemoteConnectorInfo> resultRemoteConnectorInfo = await this.container
                .Resolve<IBeldanixEngineGetConfigurationCommand>()
                .GetRemoteConnectorInfoAsync(progress, cancellationToken);

            if (resultRemoteConnectorInfo.IsFailed)
            {
                // ToResult drops the value and keeps the errors, so the caller receives a plain
                // Result.
                return resultRemoteConnectorInfo.ToResult();
            }

            RemoteConnectorInfo remoteConnectorInfo = resultRemoteConnectorInfo.Value;

            // The authentication host is always set to the new servername. The connector host
            // keeps its current value unless that is blank, and both ports are kept. For example,
            // with a blank current connector host and servername "pbx1", both hosts become "pbx1".
            var remoteConnectorAccessInfo = new RemoteConnectorAccessInfo
            {
                AuthenticationEndpointHost = servername,
                AuthenticationEndpointPort = remoteConnectorInfo.AuthenticationEndpointPort,
                ConnectorEndpointHost = string.IsNullOrWhiteSpace(remoteConnectorInfo.ConnectorEndpointHost) ? servername : remoteConnectorInfo.ConnectorEndpointHost,
                ConnectorEndpointPort = remoteConnectorInfo.ConnectorEndpointPort
            };

            return await this.container
                .Resolve<IBeldanixEngineRemoteConnectorCommand>()
                .SetRemoteConnectorAccessAsync(remoteConnectorAccessInfo, progress, cancellationToken);
        }

        private RemoteConnectorAccessInfo UpdateMissingParameters(RemoteConnectorAccessInfo remoteConnectorAccessInfo, RemoteConnectorInfo remoteConnectorInfo)
        {
            // Every field is copied from the request, then blanks and zeros are filled from the
            // current settings. For example, a request host "" with port 8443, against current
            // "hostA" with port 443, gives "hostA" and 8443. A port of 0 therefore cannot be set
            // through this path.
            var result = new RemoteConnectorAccessInfo
            {
                AuthenticationEndpointHost = remoteConnectorAccessInfo.AuthenticationEndpointHost,
                AuthenticationEndpointPort = remoteConnectorAccessInfo.AuthenticationEndpointPort,
                ConnectorEndpointHost = remoteConnectorAccessInfo.ConnectorEndpointHost,
                ConnectorEndpointPort = remoteConnectorAccessInfo.ConnectorEndpointPort,
            };

            if (string.IsNullOrWhiteSpace(remoteConnectorAccessInfo.AuthenticationEndpointHost))
            {
                result.AuthenticationEndpointHost = remoteConnectorInfo.AuthenticationEndpointHost;
            }

            if (remoteConnectorAccessInfo.AuthenticationEndpointPort == 0)
            {
                result.AuthenticationEndpointPort = remoteConnectorInfo.AuthenticationEndpointPort;
            }

            if (string.IsNullOrWhiteSpace(remoteConnectorAccessInfo.ConnectorEndpointHost))
            {
                result.ConnectorEndpointHost = remoteConnectorInfo.ConnectorEndpointHost;
            }

            if (remoteConnectorAccessInfo.ConnectorEndpointPort == 0)
            {
                result.ConnectorEndpointPort = remoteConnectorInfo.ConnectorEndpointPort;
            }

            return result;
        }

        private async Task<bool> IsOnlineLicenseMode()
        {
            // Online licensing is taken to mean the engine reports established trust.
            Result<bool> resultTrust = await this.container
                .Resolve<IBeldanixEngineGetConfigurationCommand>()
                .IsTrustEstablished(null, this.cancellationTokenSource.Token);

            // A failed check and a false answer both return false. Each logs its own message, so
            // callers just return 3.
            if (resultTrust.IsFailed)
            {
                this.logger.Error("Could not detect licensing mode.");
                return false;
            }

            if (resultTrust.Value)
            {
                return true;
            }

            this.logger.Information("For this command Velvodex Online Licensing must be used.");
            return false;
        }

        private async Task<bool> IsCertificateModeAutomatic()
        {
            // The configuration is re-read on every call; nothing is cached between checks.
            Result<BeldanixConfiguration> resultConfigInfo = await this.container
                .Resolve<IBeldanixEngineGetConfigurationCommand>()
                .GetConfigurationAsync(null, this.cancellationTokenSource.Token);

            // A read failure returns false, so callers cannot tell it apart from manual mode.
            if (resultConfigInfo.IsFailed)
            {
                this.logger.Error("Could not get configuration.");
                return false;
            }

            return resultConfigInfo.Value.ServernameMode == ServernameMode.Automatic &&
                   resultConfigInfo.Value.TlsCertificateMode == CertificateMode.Automatic;
        }

        private async Task<Result> RemoveScheduledTasks()
        {
            // The renewal task is removed first. If that fails, the DNS task is not attempted, and
            // the failing result is returned with its errors intact.
            Result resultRemoveRenewCertTask = await this.container
                .Resolve<IBeldanixEngineTaskCommand>()
                .RemoveTaskAsync(TaskType.IpPbxLetsEncrypt, null, this.cancellationTokenSource.Token);

            if (resultRemoveRenewCertTask.IsFailed)
            {
                return resultRemoveRenewCertTask;
            }

            Result resultRemoveAddDnsTask = await this.container
                .Resolve<IBeldanixEngineTaskCommand>()
                .RemoveTaskAsync(TaskType.IpPbxVelvodexOnDns, null, this.cancellationTokenSource.Token);

            // Returning Result.Ok() rather than the second result drops anything else that result
            // carried when it succeeded.
            return resultRemoveAddDnsTask.IsFailed ? resultRemoveAddDnsTask : Result.Ok();
        }

        private bool ConfirmationRequest(string requestMessage)
        {
            // The prompt ends with "\n", not Environment.NewLine.
            Console.Write(requestMessage + " [Y/N]\n");
            string response = Console.ReadLine();
            // Only "Y" or "y" is accepted. "yes", an empty line or null at end of input all count
            // as no, and the cancellation is logged.
            if (response?.Equals("Y", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                return true;
            }

            this.logger.Information("Action cancelled by user");
            return false;
        }

        /// <summary>
        /// Returns true only for Valid and AlmostExpired; AlmostExpired is logged but still allows installation,
        /// and any value this switch does not know is treated as invalid.
        /// </summary>
        private bool HandleCertificateValidationResult(Result<CertificateValidationResult> validationResult)
        {
            // This branch covers a failure of the check itself, as opposed to a certificate that
            // was judged invalid.
            if (validationResult.IsFailed)
            {
                this.logger.Error("Certificate validation failed");
                return false;
            }

            switch (validationResult.Value)
            {
                case CertificateValidationResult.Valid:
                    return true;
                case CertificateValidationResult.AlmostExpired:
                    this.logger.Warning("Your certificate will expire soon!");
                    return true;
                case CertificateValidationResult.Expired:
                    this.logger.Error("Your certificate is no longer valid!");
                    return false;
                case CertificateValidationResult.PrivateKeyMissing:
                    this.logger.Error("Your certificate does not contain a private key!");
                    return false;
                default:
                    this.logger.Error("Unexpected validation Result");
                    return false;
            }
        }
    }
}
