/*
 * Builds a System.CommandLine command tree for the setup tool and runs it against the process
 * arguments. The constructor assembles the root command from the private Create methods. Each of
 * those methods sets up options, an administrator-rights validator and a handler that passes the
 * bound values to the shared CommandlineEngine. Parse invokes the tree once and blocks until the
 * selected handler finishes, then returns the resulting exit code. Whether verbose logging is
 * enabled is read once, at construction, and decides whether the install, swyxondns and
 * renew-letsencrypt groups are listed in help.
 */
using Beldanix.Contracts.Models;
using Beldanix.Utility;
using System;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.Parsing;
using System.IO;
using System.Security.Principal;
using Symbol = System.CommandLine.Symbol;

namespace Beldanix.Cli
{
    internal class CommandlineParser
    {
        /// <summary>
        /// Taken from the static Serilog logger when the instance is created, so logging must be
        /// configured before construction. Otherwise this context and the expert-mode check both
        /// see the default logger.
        /// </summary>
        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<CommandlineParser>();
        private readonly CommandlineEngine _commandLineEngine;
        /// <summary>
        /// True when the configured logger accepts Verbose events. It is read only to decide
        /// whether the expert command groups are hidden from help.
        /// </summary>
        private readonly bool _isExpertMode;
        /// <summary>
        /// Root of the tree; Parse invokes it, and it has no handler of its own, so only
        /// subcommands act.
        /// </summary>
        private readonly RootCommand _rootCommand;

        public CommandlineParser(CommandlineEngine commandLineEngine)
        {
            _commandLineEngine = commandLineEngine;

            _logger.Verbose("Configure parser");
            _isExpertMode = _logger.IsEnabled(Serilog.Events.LogEventLevel.Verbose);
            _rootCommand = new RootCommand(string.Empty);
            _rootCommand.AddCommand(CreateShowCommand());
            _rootCommand.AddCommand(CreateConfigureCommand());
            _rootCommand.AddCommand(CreateInstallCommand());
            // Uses Add rather than AddCommand because CreateVelvodexOnDnsCommand is declared to
            // return Symbol, although the object it builds is a Command.
            _rootCommand.Add(CreateVelvodexOnDnsCommand());
            _rootCommand.AddCommand(CreateLetsEncryptCommand());
            _rootCommand.AddCommand(CreateResetCommand());
            _rootCommand.AddCommand(CreateUnregisterCommand());
            _rootCommand.Description = "Velvodex Connectivity Setup Tool";
            _logger.Verbose("Configure parser done");
        }

        public int Parse(string[] args)
        {
            // Blocks on the asynchronous invocation until the chosen handler has completed.
            // Parsing, validation and help output all happen inside InvokeAsync, and the integer
            // it yields is returned by Main as the process exit code.
            return _rootCommand.InvokeAsync(args).Result;
        }

        /// <summary>
        /// Serves as the validator for every leaf command. Returning null lets System.CommandLine
        /// run the handler; a non-null string is reported as a validation error and the handler is
        /// not invoked. Only membership of the current process identity in the Windows
        /// Administrators role is tested here.
        /// </summary>
        private string IsElevated(string commandName)
        {
            // Under UAC an unelevated token reports false here even for an administrator account,
            // which is why the message asks for an elevated command prompt.
            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                return null;

            var missingRights = "Windows and VelvodexWare administrator rights are required to use this command in an elevated command prompt!";
            // The refusal is logged as an error with the command name as a structured property
            // before the same text is handed back to the parser.
            _logger.Error("{commandName}: {missingRights}", commandName, missingRights);
            return missingRights;
        }

        private Command CreateInstallCommand()
        {
            var installCertificateCommand = new Command("certificate", "Install a certificate.");
            // Required option: if it is absent the parser reports an error and the handler does
            // not run.
            installCertificateCommand.AddOption(new Option<string>(new[] { "--certificate-file", "-c" }, "PFX file containing the certificate and private key to use.") { IsRequired = true });
            installCertificateCommand.AddOption(new Option<string>(new[] { "--password", "-p" }, "PFX file password. Use '-' to read password from stdin."));

            installCertificateCommand.AddValidator(commandResult => IsElevated(installCertificateCommand.Name));
            installCertificateCommand.Handler = CommandHandler.Create<FileInfo, string, string, string>(async (certificateFile, password, thumbprint, commonName) =>
            {
                // An omitted --password reaches PasswordHelper as null, since the string option
                // has no default.
                var securePassword = PasswordHelper.GetSecurePassword(password);
                return await _commandLineEngine.CreateInstallCertificateCommand(certificateFile, securePassword);
            });

            var installCommand = new Command("install", "Install a certificate.");
            installCommand.AddCommand(installCertificateCommand);
            // IsHidden only removes the group from help output; typing the command still parses
            // and runs it.
            installCommand.IsHidden = !_isExpertMode;
            return installCommand;
        }

        private Command CreateConfigureCommand()
        {
            Command configureAutomaticCommand = new("automatic", "Configure the system in automatic mode. For automatic configuration Velvodex Online Licensing must be used.");
            configureAutomaticCommand.AddOption(new Option<string>(new[] { "--email", "-e" }, "Email to be used for Let's Encrypt.") { IsRequired = true });
            // Not required, so the IpAddress copied into the configuration object may be null.
            configureAutomaticCommand.AddOption(new Option<string>(new[] { "--ip-address", "-i" }, "Static public IP. (Optional, otherwise IP address is automatically detected.)"));

            configureAutomaticCommand.AddValidator(commandResult => IsElevated(configureAutomaticCommand.Name));
            // Packs both bound values into a ConfigurationInfoAutomatic and awaits the engine
            // call, whose result becomes the invocation's exit code.
            configureAutomaticCommand.Handler = CommandHandler.Create<string, string>(async (email, ipAddress) =>
            {
                return await _commandLineEngine.CreateConfigureAutomaticCommand(new ConfigurationInfoAutomatic()
                {
                    LetsEncryptEmailAddress = email,
                    IpAddress = ipAddress
                });
            });

            Command configureManualCommand = new("manual", "Configure the system in manual mode.");
            configureManualCommand.AddOption(new Option<string>(new[] { "--name", "-n" }, "Set server name. You have to configure your DNS to resolve the name to this VelvodexWare host.") { IsRequired = true });
            configureManualCommand.AddOption(new Option<string>(new[] { "--file", "-f" }, "Certificate pfx file.") { IsRequired = true });
            configureManualCommand.AddOption(new Option<string>(new[] { "--password", "-p" }, "Certificate pfx file password. Use '-' to read password from stdin."));

            configureManualCommand.AddValidator(commandResult => IsElevated(configureManualCommand.Name));
            // Parameters bind to options by name, not by position, so listing password before file
            // here does not swap the values.
            configureManualCommand.Handler = CommandHandler.Create<string, string, string>(async (name, password, file) =>
            {
                var securePassword = PasswordHelper.GetSecurePassword(password);
                return await _commandLineEngine.CreateConfigureManualCommand(new ConfigurationInfoManual()
                {
                    Servername = name,
                    CertFile = file,
                    Password = securePassword
                });
            });

            Command configureRemoteConnectorAccessCommand = new("access", "Configure remote access");
            configureRemoteConnectorAccessCommand.AddOption(new Option<string>(new[] { "--authhost", "-ah" }, "Authentication Server Host (use FQDN or public IP)"));
            // No default value is configured for either port option. The default quoted in the
            // description text is not applied by this parser.
            configureRemoteConnectorAccessCommand.AddOption(new Option<Int32>(new[] { "--authport", "-ap" }, "Authentication Server Port (default: 9101)"));
            configureRemoteConnectorAccessCommand.AddOption(new Option<string>(new[] { "--rchost", "-rh" }, "RemoteConnector Server Host (use FQDN or public IP)"));
            configureRemoteConnectorAccessCommand.AddOption(new Option<Int32>(new[] { "--rcport", "-rp" }, "RemoteConnector Server Port (default: 16203)"));

            // All four access options are optional, so any subset may be supplied and the rest
            // arrive unset in RemoteConnectorAccessInfo.
            configureRemoteConnectorAccessCommand.Handler = CommandHandler.Create<string, Int32, string, Int32>(async (authHost, authPort, rcHost, rcPort) =>
            {
                return await _commandLineEngine.CreateConfigureRemoteConnectorAccessCommand(new RemoteConnectorAccessInfo()
                {
                    AuthenticationEndpointHost = authHost,
                    AuthenticationEndpointPort = authPort,
                    ConnectorEndpointHost = rcHost,
                    ConnectorEndpointPort = rcPort
                });
            });

            // The validator is attached after the handler. Both are only consulted at invocation
            // time, so the order of these calls has no effect.
            configureRemoteConnectorAccessCommand.AddValidator(commandResult => IsElevated(configureRemoteConnectorAccessCommand.Name));

            Command configureRemoteConnectorEnableCommand = new("enable", "Enable Remote Access");
            // Takes no options; the engine call alone decides what enabling does, and the disable
            // command below mirrors it.
            configureRemoteConnectorEnableCommand.Handler = CommandHandler.Create(async () =>
            {
                return await _commandLineEngine.CreateConfigureRemoteConnectorEnableCommand();
            });
            configureRemoteConnectorEnableCommand.AddValidator(commandResult => IsElevated(configureRemoteConnectorEnableCommand.Name));

            Command configureRemoteConnectorDisableCommand = new("disable", "Disable Remote Access");
            configureRemoteConnectorDisableCommand.Handler = CommandHandler.Create(async () =>
            {
                return await _commandLineEngine.CreateConfigureRemoteConnectorDisableCommand();
            });
            configureRemoteConnectorDisableCommand.AddValidator(commandResult => IsElevated(configureRemoteConnectorDisableCommand.Name));

            // Groups access, enable and disable under "configure remoteconnector". This
            // intermediate command has no handler or validator, so only its subcommands check
            // rights and act.
            Command configureRemoteAccessCommand = new("remoteconnector", "Configure RemoteConnector settings.");
            configureRemoteAccessCommand.AddCommand(configureRemoteConnectorAccessCommand);
            configureRemoteAccessCommand.AddCommand(configureRemoteConnectorEnableCommand);
            configureRemoteAccessCommand.AddCommand(configureRemoteConnectorDisableCommand);

            // Top-level "configure" with automatic, manual and remoteconnector beneath it. It is
            // not hidden, unlike install and renew-letsencrypt.
            Command configureCommand = new("configure", "Configure the system according to the selected mode.");
            configureCommand.AddCommand(configureAutomaticCommand);
            configureCommand.AddCommand(configureManualCommand);
            configureCommand.AddCommand(configureRemoteAccessCommand);

            return configureCommand;
        }

        private Command CreateShowCommand()
        {
            Command showConfigurationCommand = new("configuration", "Show current configuration.");

            showConfigurationCommand.AddValidator(commandResult => IsElevated(showConfigurationCommand.Name));
            showConfigurationCommand.Handler = CommandHandler.Create(async () =>
            {
                return await _commandLineEngine.CreateShowConfigurationCommand();
            });

            Command showCertificateCommand = new("certificate", "Show information about installed VelvodexWare certificate.");

            showCertificateCommand.AddValidator(commandResult => IsElevated(showCertificateCommand.Name));
            // A synchronous lambda returns the engine's result directly instead of awaiting it, as
            // the dns remove and update handlers also do.
            showCertificateCommand.Handler = CommandHandler.Create(() =>
            {
                return _commandLineEngine.CreateShowCertificateCommand();
            });

            Command showCommand = new("show", "Show current configuration or certificate.");
            showCommand.AddCommand(showConfigurationCommand);
            showCommand.AddCommand(showCertificateCommand);

            return showCommand;
        }

        /// <summary>
        /// Builds a group typed as "swyxondns" holding "update" and "challenge", with "challenge"
        /// in turn holding "add" and "remove".
        /// </summary>
        private Symbol CreateVelvodexOnDnsCommand()
        {
            var dnsChallengeAddCommand = new Command("add", "Add Let's Encrypt DNS-01 challenge token to the associated FQDN in VelvodexON DNS.");
            // The DNS-01 token must be given; "remove" takes no token at all.
            dnsChallengeAddCommand.AddOption(new Option<string>(new[] { "--token", "-t" }, "Token for DNS challenge.") { IsRequired = true });

            dnsChallengeAddCommand.Handler = CommandHandler.Create<string>(async (token) =>
            {
                return await _commandLineEngine.CreateDnsChallengeAddCommand(token);
            });
            dnsChallengeAddCommand.AddValidator(commandResult => IsElevated(dnsChallengeAddCommand.Name));

            var dnsChallengeRemoveCommand = new Command("remove", "Remove Let's Encrypt DNS-01 challenge token from the associated FQDN in VelvodexON DNS.");

            dnsChallengeRemoveCommand.Handler = CommandHandler.Create(() =>
            {
                return _commandLineEngine.CreateDnsChallengeRemoveCommand();
            });
            dnsChallengeRemoveCommand.AddValidator(commandResult => IsElevated(dnsChallengeRemoveCommand.Name));

            var velvodexOnDnsChallengeCommand = new Command("challenge", "Add or remove Let's Encrypt DNS-01 challenge token in VelvodexON DNS.");
            velvodexOnDnsChallengeCommand.AddCommand(dnsChallengeAddCommand);
            velvodexOnDnsChallengeCommand.AddCommand(dnsChallengeRemoveCommand);

            var velvodexOnDnsUpdateCommand = new Command("update", "Detect the dynamic public IP address and update the associated FQDN in VelvodexON DNS.");

            velvodexOnDnsUpdateCommand.Handler = CommandHandler.Create(() =>
            {
                return _commandLineEngine.CreateVelvodexOnDnsUpdateCommand();
            });
            velvodexOnDnsUpdateCommand.AddValidator(commandResult => IsElevated(velvodexOnDnsUpdateCommand.Name));

            var swyxondns = new Command("swyxondns", "Commands using VelvodexON DNS.");
            swyxondns.AddCommand(velvodexOnDnsUpdateCommand);
            swyxondns.AddCommand(velvodexOnDnsChallengeCommand);
            // Shown in help only in expert mode, like install and renew-letsencrypt.
            swyxondns.IsHidden = !_isExpertMode;

            return swyxondns;
        }

        private Command CreateResetCommand()
        {
            var resetCommand = new Command("reset", "Reset configuration");
            // Boolean flag: present on the command line means true, absent means false, and the
            // value is passed straight to the engine.
            resetCommand.AddOption(new Option<bool>(new[] { "--skipConfirmation", "-y" }, "Skip confirmation dialog"));

            resetCommand.Handler = CommandHandler.Create<bool>(async (skipConfirmation) =>
            {
                return await _commandLineEngine.CreateResetCommand(skipConfirmation);
            });

            resetCommand.AddValidator(commandResult => IsElevated(resetCommand.Name));

            return resetCommand;
        }

        private Command CreateUnregisterCommand()
        {
            var unregisterCommand = new Command("unregister", "Unregister FQDN from VelvodexON DNS");
            // Same flag name and aliases as reset, bound the same way and forwarded to the
            // unregister engine call.
            unregisterCommand.AddOption(new Option<bool>(new[] { "--skipConfirmation", "-y" }, "Skip confirmation dialog"));

            unregisterCommand.Handler = CommandHandler.Create<bool>(async (skipConfirmation) =>
            {
                return await _commandLineEngine.CreateUnregisterCommand(skipConfirmation);
            });

            unregisterCommand.AddValidator(commandResult => IsElevated(unregisterCommand.Name));

            return unregisterCommand;
        }

        private Command CreateLetsEncryptCommand()
        {
            // A single-level command with no options; hidden outside expert mode, yet still run
            // when typed.
            var letsEncryptCommand = new Command("renew-letsencrypt", "Trigger Let's Encrypt client to renew a certificate.");

            letsEncryptCommand.Handler = CommandHandler.Create(async () =>
            {
                return await _commandLineEngine.CreateRenewLetsEncryptCommand();
            });

            letsEncryptCommand.AddValidator(commandResult => IsElevated(letsEncryptCommand.Name));

            letsEncryptCommand.IsHidden = !_isExpertMode;
            return letsEncryptCommand;
        }
    }
}
