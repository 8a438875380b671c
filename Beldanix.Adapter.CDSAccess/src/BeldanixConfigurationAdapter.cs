/*
 * Reads and writes the Beldanix server settings, certificate details, remote connector endpoints
 * and control center URL held by a configuration library, converting between the contract models
 * and the library's own types. Every public method except GetRandomPassword follows one pattern:
 * log its name at Verbose level, move the work onto the thread pool with Task.Run, borrow a
 * library manager through ILibManagerAccess.DoWithLibManager, and wrap the outcome in a
 * FluentResults Result. Enum values cross between the two models only through the private static
 * From/To mapping methods at the end of the class, and these are not exact inverses of each other.
 * Besides the constant, the class keeps no state other than the injected logger and access object.
 */
using FluentResults;
using IpPbx.Configuration.Model.Entities;
using IpPbx.Configuration.Model.Parameters;
using IpPbx.Configuration.Model.Info;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Beldanix.Adapter.CDSAccess.Interfaces;
using Serilog;
using SWConfigDataClientLib;
using SWConfigDataSharedLib.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstallationState = Beldanix.Contracts.Models.InstallationState;
using BeldanixConfiguration = Beldanix.Contracts.Models.BeldanixConfiguration;
using CertificateMode = Beldanix.Contracts.Models.CertificateMode;

namespace Beldanix.Adapter.CDSAccess
{
	public class BeldanixConfigurationAdapter : IBeldanixConfiguration
	{
		/// <summary>
		/// Passed as the second argument to AddAdminUser for every admin user that
		/// AddVelvodexOnDnsAdminUser adds.
		/// </summary>
		private const string VelvodexOnDnsUser = "DNSOperator";

		/// <summary>
		/// Each public method that touches configuration hands DoWithLibManager a lambda and
		/// returns the Result it gives back.
		/// </summary>
		private readonly ILibManagerAccess libManagerAccess;
		private readonly ILogger logger;

		public BeldanixConfigurationAdapter(ILogger logger, ILibManagerAccess libManagerAccess)
		{
			this.logger = logger;
			this.libManagerAccess = libManagerAccess;
		}

		public Task<Result<bool>> IsTrustEstablishedAsync(IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("IsTrustEstablishedAsync");
			// The token given to Task.Run only stops the work if it is cancelled before the
			// delegate starts. Nothing inside the delegate checks it, so a library call that is
			// already running completes.
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// Trust counts as established only when the global configuration reports this
					// server as Master. Any other server type yields Ok(false), not a failed
					// Result.
					var isTrustEnabled = libManager.GetGlobalConfigItems().ServerType == SWConfigDataClientLib.Proxies.GlobalConfig.ServerType.Master;
					logger.Verbose("IsTrustEstablishedAsync: {isTrustEnabled}", isTrustEnabled);
					return Result.Ok(isTrustEnabled);
				});
			}, cancellationToken);
		}

		public Task<Result> AddVelvodexOnDnsAdminUser(string windowsUserIdentity, IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("AddVelvodexOnDnsAdminUser {windowsUserIdentity}", windowsUserIdentity);
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// The returned user id is only logged. The caller receives a plain Ok.
					var userId = libManager.GetAdminFacade().AddAdminUser(windowsUserIdentity, VelvodexOnDnsUser);
					logger.Verbose("Added Admin User with user id {userId}", userId);
					return Result.Ok();
			});
			}, cancellationToken);
		}

		public Task<Result<BeldanixConfiguration>> GetBeldanixConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("GetBeldanixConfigurationAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// The lookup uses the fixed name "IpPbxServer", the same name
					// RemoveBeldanixConfigurationAsync passes. The Set methods below take no name.
					var beldanixConfiguration = libManager.GetAdminFacade().GetBeldanixConfiguration("IpPbxServer");
					// When no configuration exists, empty strings and the Unknown
					// modes are returned instead of null, so callers can read the fields without a
					// null check.
					if (beldanixConfiguration == null)
					{
						return Result.Ok(new BeldanixConfiguration
						{
							Servername = string.Empty,
							PublicIpAddress = string.Empty,
							LetsEncryptEmailAddress = string.Empty,
							ServernameMode = ServernameMode.Unknown,
							TlsCertificateMode = CertificateMode.Unknown
						});
					}

					// Field names differ between the two models (ServerName vs Servername,
					// LetsEncryptEmail vs LetsEncryptEmailAddress). The two modes go through the
					// mapping helpers, so a stored SelfSigned or Auto certificate mode both read
					// as SelfSigned.
					return Result.Ok(new BeldanixConfiguration
					{
						Servername = beldanixConfiguration.ServerName,
						PublicIpAddress = beldanixConfiguration.PublicIpAddress,
						LetsEncryptEmailAddress = beldanixConfiguration.LetsEncryptEmail,
						ServernameMode = FromCdsServernameMode(beldanixConfiguration.ServerNameMode),
						TlsCertificateMode = FromCdsCertificateMode(beldanixConfiguration.TlsCertificateMode)
					});
				});
			}, cancellationToken);
		}

		public Task<Result> RemoveBeldanixConfigurationAsync(IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("RemoveBeldanixConfigurationAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// Uses the same "IpPbxServer" name as the read in
					// GetBeldanixConfigurationAsync.
					libManager.GetAdminFacade().RemoveBeldanixConfiguration("IpPbxServer");
					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> SetServernameModeAsync(ServernameMode mode, IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("SetServernameModeAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// Each stored setting has its own library call: the mode here, the name and
					// address in SetDnsInfoAsync, and the e-mail in SetLetsEncryptEmailAsync.
					libManager.GetAdminFacade().SetBeldanixServerNameMode(ToCdsServernameMode(mode));
					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> SetDnsInfoAsync(string servername, string ipAddress, IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("SetDnsInfoAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// Server name and IP address are passed through as given. This class does no
					// validation, so empty or null values reach the library unchanged.
					libManager.GetAdminFacade().SetBeldanixDnsInfo(servername, ipAddress);
					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> SetLetsEncryptEmailAsync(string emailAddress, IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("SetLetsEncryptEmail");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					libManager.GetAdminFacade().SetBeldanixLetsEncryptEmail(emailAddress);
					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> SetTlsCertificateModeAsync(CertificateMode certificateMode, IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("SetTlsCertificateModeAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					libManager.GetAdminFacade().SetBeldanixTlsCertificateMode(ToCdsCertificateMode(certificateMode));
					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result<CertificateInfo>> GetBeldanixCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("GetBeldanixCertificateInfoAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					var certificateInfo = libManager.GetAdminFacade().GetBeldanixCertificateInfo("IpPbxServer");
					if (certificateInfo == null)
					{
						// With no stored info, Name, Thumbprint, Issuer and the store fields keep
						// their defaults. InstallationStates is an empty dictionary and ValidUntil
						// is DateTimeOffset.MinValue, so a caller can iterate the map without a
						// null check.
						return Result.Ok(new CertificateInfo
						{
							InstallationStates = new Dictionary<string, InstallationState>(),
							ValidUntil = DateTimeOffset.MinValue
						});
					}

					// Each installation state is converted per key. For example, a Failed entry
					// becomes InstallationFailed, and Completed or any state without a case
					// becomes Installed.
					return Result.Ok(new CertificateInfo
					{
						Name = certificateInfo.Name,
						Thumbprint = certificateInfo.ThumbPrint,
						Issuer = certificateInfo.Issuer,
						StoreName = certificateInfo.StoreName,
						StoreLocation = certificateInfo.StoreLocation,
						ValidUntil = certificateInfo.ValidUntil,
						InstallationStates = certificateInfo.InstallationStates.ToDictionary(key => key.Key, keyValuePair => FromCdsInstallationType(keyValuePair.Value))
					});
				});
			}, cancellationToken);
		}

		public Task<Result> SetCertificateInfoAsync(CertificateInfo certificateInfo, IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("SetCertificateInfoAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// certificateInfo and its InstallationStates must be non-null.
					// Enumerable.ToDictionary throws ArgumentNullException on a null source, and
					// that exception is thrown inside the lambda passed to DoWithLibManager.
					var beldanixCertificateInfo = new BeldanixCertificateInfo
					{
						Name = certificateInfo.Name,
						ThumbPrint = certificateInfo.Thumbprint,
						Issuer = certificateInfo.Issuer,
						StoreName = certificateInfo.StoreName,
						StoreLocation = certificateInfo.StoreLocation,
						ValidUntil = certificateInfo.ValidUntil,
						InstallationStates = certificateInfo.InstallationStates.ToDictionary(key => key.Key, keyValuePair => ToCdsInstallationType(keyValuePair.Value))
					};

					// The whole object is sent at once. Unlike the Get and Remove calls, no server
					// name is passed here.
					libManager.GetAdminFacade().PutBeldanixCertificateInfo(beldanixCertificateInfo);
					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> RemoveBeldanixCertificateInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("RemoveBeldanixCertificateInfoAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// Removes by the same "IpPbxServer" name that GetBeldanixCertificateInfoAsync
					// reads with.
					libManager.GetAdminFacade().RemoveBeldanixCertificateInfo("IpPbxServer");
					return Result.Ok();
				});
			}, cancellationToken);
		}

		public string GetRandomPassword()
        {
			// Runs synchronously, with no library manager and no logging. The value 20 is passed
			// to SRandomPassword.Generate as is.
			return SRandomPassword.Generate(20);
        }

		public Task<Result<RemoteConnectorInfo>> GetRemoteConnectorInfoAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
			logger.Verbose("GetRemoteConnectorInfoAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					var remoteConnectorConfig  = libManager.GetGlobalConfigEnum().GetRemoteConnectorConfig();
					if (remoteConnectorConfig == null)
					{
						// With no stored config, the result is built with the parameterless
						// constructor and no fields set.
						return Result.Ok(new RemoteConnectorInfo());
					}

					// The host and port of each of the two endpoint objects are copied into flat
					// fields of the contract model.
					return Result.Ok(new RemoteConnectorInfo 
						{ 
							EnableRemoteAccess = remoteConnectorConfig.Enabled, 
							AuthenticationEndpointHost = remoteConnectorConfig.AuthenticationEndpoint.Host,
							AuthenticationEndpointPort = remoteConnectorConfig.AuthenticationEndpoint.Port,
							ConnectorEndpointHost = remoteConnectorConfig.ConnectorEndpoint.Host,
							ConnectorEndpointPort = remoteConnectorConfig.ConnectorEndpoint.Port
						});
				});
			}, cancellationToken);
		}

		public Task<Result> SetRemoteConnectorAccessAsync(RemoteConnectorAccessInfo remoteConnectorAccessInfo, IProgress<int> progress, CancellationToken cancellationToken)
		{
			logger.Verbose("SetRemoteConnectorAccessAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// This is a read-modify-write: the stored config is loaded first, so Enabled
					// and every field not assigned below are saved back unchanged. The method
					// expects a stored config to exist, because unlike GetRemoteConnectorInfoAsync
					// it has no null branch.
					var remoteConnectorConfig = libManager.GetGlobalConfigEnum().GetRemoteConnectorConfig();

					remoteConnectorConfig.AuthenticationEndpoint.Host = remoteConnectorAccessInfo.AuthenticationEndpointHost;
					remoteConnectorConfig.AuthenticationEndpoint.Port = remoteConnectorAccessInfo.AuthenticationEndpointPort;
					remoteConnectorConfig.ConnectorEndpoint.Host = remoteConnectorAccessInfo.ConnectorEndpointHost;
					remoteConnectorConfig.ConnectorEndpoint.Port = remoteConnectorAccessInfo.ConnectorEndpointPort;
					
					libManager.GetGlobalConfigEnum().SaveRemoteConnectorConfig(remoteConnectorConfig);

					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> SetRemoteConnectorEnableAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
			logger.Verbose("SetRemoteConnectorEnableAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// Uses the same read-modify-write as SetRemoteConnectorAccessAsync, so the
					// endpoints stay as stored and only Enabled changes. Calling it when the
					// connector is already enabled still saves the config again.
					var remoteConnectorConfig = libManager.GetGlobalConfigEnum().GetRemoteConnectorConfig();
					remoteConnectorConfig.Enabled = true;
					libManager.GetGlobalConfigEnum().SaveRemoteConnectorConfig(remoteConnectorConfig);

					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> SetRemoteConnectorDisableAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
			logger.Verbose("SetRemoteConnectorDisableAsync");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// Mirrors SetRemoteConnectorEnableAsync with Enabled set to false. The
					// endpoints are saved back unchanged, so a later enable finds the same host
					// and port values.
					var remoteConnectorConfig = libManager.GetGlobalConfigEnum().GetRemoteConnectorConfig();
					remoteConnectorConfig.Enabled = false;
					libManager.GetGlobalConfigEnum().SaveRemoteConnectorConfig(remoteConnectorConfig);

					return Result.Ok();
				});
			}, cancellationToken);
		}

		public Task<Result> SetControlCenterConfiguration(string sccBaseUrl, IProgress<int> progress, CancellationToken cancellationToken)
        {
			logger.Verbose("SetControlCenterConfiguration");
			return Task.Run(() =>
			{
				return libManagerAccess.DoWithLibManager(libManager =>
				{
					// The current configuration is read only to copy its two relative paths.
					// sccBaseUrl replaces the stored base URL.
					var controlCenterConfiguration = libManager.GetAdminFacade().GetControlCenterConfiguration();
					// A new object is built instead of editing the one that was read, so only the
					// base URL and the two password-reset paths reach the store. Any other field
					// of the stored configuration, including one holding a password, is not
					// carried over.
					ControlCenterConfiguration controlCenterConfigurationWithoutPassword = new ControlCenterConfiguration
					{
						BaseUrl = sccBaseUrl,
						PasswordResetCreateRelativePath = controlCenterConfiguration.PasswordResetCreateRelativePath,
						PasswordResetPerformRelativePath = controlCenterConfiguration.PasswordResetPerformRelativePath
					};
					libManager.GetAdminFacade().PutControlCenterConfiguration(controlCenterConfigurationWithoutPassword);

					return Result.Ok();
				});
			}, cancellationToken);
		}

		/// <summary>
		/// The library value None means the contract's Automatic, not "no mode". A stored None
		/// reads as Automatic, and ToCdsServernameMode writes Automatic back as None.
		/// </summary>
		private static ServernameMode FromCdsServernameMode(BeldanixServerNameMode mode)
		{
			switch (mode)
			{
				case BeldanixServerNameMode.None:
					return ServernameMode.Automatic;
				case BeldanixServerNameMode.Manual:
					return ServernameMode.Manual;
				case BeldanixServerNameMode.Ip:
					return ServernameMode.PublicIpAddress;
				// Any other stored mode is reported as Unknown, the same value used when no
				// configuration exists at all.
				default:
					return ServernameMode.Unknown;
			}
		}

		/// <summary>
		/// This is not a one-to-one inverse of ToCdsCertificateMode. A stored Auto reads as
		/// SelfSigned, and writing that value back stores SelfSigned, so Auto does not survive a
		/// read followed by a write.
		/// </summary>
		private static CertificateMode FromCdsCertificateMode(BeldanixCertificateMode certificateMode)
		{
			switch (certificateMode)
			{
				case BeldanixCertificateMode.LetsEncrypt:
					return CertificateMode.Automatic;
				case BeldanixCertificateMode.CERTobtain:
					return CertificateMode.CERTobtain;
				case BeldanixCertificateMode.Manual:
					return CertificateMode.Manual;
				// Both kinds of certificate the system generates for itself are self-signed.
				case BeldanixCertificateMode.SelfSigned:
				case BeldanixCertificateMode.Auto:
					return CertificateMode.SelfSigned;
				default:
					return CertificateMode.Unknown;
			}
		}

		/// <summary>
		/// Reverses FromCdsServernameMode for the three named modes, and is used only by
		/// SetServernameModeAsync.
		/// </summary>
		private static BeldanixServerNameMode ToCdsServernameMode(ServernameMode mode)
		{
			switch (mode)
			{
				case ServernameMode.Automatic:
					return BeldanixServerNameMode.None;
				case ServernameMode.Manual:
					return BeldanixServerNameMode.Manual;
				case ServernameMode.PublicIpAddress:
					return BeldanixServerNameMode.Ip;
				// Unknown and any unknown value are stored as None. On the next read,
				// FromCdsServernameMode returns Automatic, so a round trip does not preserve
				// Unknown.
				default:
					return BeldanixServerNameMode.None;
			}
		}

		/// <summary>
		/// Used by SetTlsCertificateModeAsync. The four named contract modes each map to one
		/// library mode, and the contract has no case that produces the library's Auto.
		/// </summary>
		private static BeldanixCertificateMode ToCdsCertificateMode(CertificateMode certificateMode)
		{
			switch (certificateMode)
			{
				case CertificateMode.Automatic:
					return BeldanixCertificateMode.LetsEncrypt;
				case CertificateMode.CERTobtain:
					return BeldanixCertificateMode.CERTobtain;
				case CertificateMode.Manual:
					return BeldanixCertificateMode.Manual;
				case CertificateMode.SelfSigned:
					return BeldanixCertificateMode.SelfSigned;
				// CertificateMode.Unknown and any unknown value are stored as LetsEncrypt. After a
				// round trip they read back as Automatic.
				default:
					return BeldanixCertificateMode.LetsEncrypt;
			}
		}

		/// <summary>
		/// Converts each value of the library's InstallationStates map when
		/// GetBeldanixCertificateInfoAsync reads certificate info.
		/// </summary>
		private static InstallationState FromCdsInstallationType(IpPbx.Configuration.Model.Entities.InstallationState installationState)
		{
			switch (installationState)
			{
				case IpPbx.Configuration.Model.Entities.InstallationState.Started:
					return InstallationState.Started;
				case IpPbx.Configuration.Model.Entities.InstallationState.InProcess:
					return InstallationState.InProcess;
				case IpPbx.Configuration.Model.Entities.InstallationState.NotInstalled:
					return InstallationState.NotInstalled;
				case IpPbx.Configuration.Model.Entities.InstallationState.Failed:
					return InstallationState.InstallationFailed;
				// Completed and any unknown state both map to Installed. The same rule applies in
				// ToCdsInstallationType.
				default:
					return InstallationState.Installed;
			}
		}

		/// <summary>
		/// Used when SetCertificateInfoAsync writes certificate info. The four named states map one
		/// to one with FromCdsInstallationType. Installed, like any value without a case, is stored
		/// as Completed, which reads back as Installed.
		/// </summary>
		private static IpPbx.Configuration.Model.Entities.InstallationState ToCdsInstallationType(InstallationState installationState)
		{
			switch (installationState)
			{
				case InstallationState.Started:
					return IpPbx.Configuration.Model.Entities.InstallationState.Started;
				case InstallationState.InProcess:
					return IpPbx.Configuration.Model.Entities.InstallationState.InProcess;
				case InstallationState.NotInstalled:
					return IpPbx.Configuration.Model.Entities.InstallationState.NotInstalled;
				case InstallationState.InstallationFailed:
					return IpPbx.Configuration.Model.Entities.InstallationState.Failed;
				default:
					return IpPbx.Configuration.Model.Entities.InstallationState.Completed;
			}
		}
	}
}
