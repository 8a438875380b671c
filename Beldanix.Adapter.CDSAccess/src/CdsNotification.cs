/*
 * Reacts to certificate installation results by nudging DCF phones through the CDS library. When
 * the global phonebook certificate is installed, it requests an LDAP configuration update. When
 * the config data store certificate is installed, it re-derives the provisioning URL by
 * autodetection. When either is installed, it tells all DCF phones to re-provision and then polls
 * until they report the expected protocol. Every library call goes through
 * ILibManagerAccess.DoWithLibManager, so the shared LibManager must have been prepared beforehand
 * or each step fails; failures are logged rather than returned.
 */
using FluentResults;
using IpPbx.Configuration.Model.Entities;
using Beldanix.Adapter.CDSAccess.Interfaces;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.DCF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstallationState = Beldanix.Contracts.Models.InstallationState;

namespace Beldanix.Adapter.CDSAccess
{

    public class CdsNotification : ICdsNotification
    {
        private readonly ILibManagerAccess libManagerAccess;
        private readonly ILogger logger;

        public CdsNotification(ILogger logger, ILibManagerAccess libManagerAccess)
        {
            this.logger = logger;
            this.libManagerAccess = libManagerAccess;
        }

        /// <summary>
        /// The returned task completes after the LDAP and URL steps and, when either certificate is
        /// installed, after the notify-and-poll sequence with its delays; the token is also passed
        /// to Task.Run, so an already cancelled token stops the work before it starts.
        /// </summary>
        public Task<Result> NotifyChangesAsync(DcfProvisioningProtocol provisioningProtocol, IDictionary<string, InstallationState> installationStates, IProgress<int> progress, CancellationToken cancellationToken)
        {
            logger.Verbose("NotifyChangesAsync");
            return Task.Run(async () =>
            {
                // Keys are looked up by the enum member name, so the dictionary must use those
                // exact strings, compared with the dictionary's own comparer.
                var isCdsCertificateProvisioned = IsCertificateProvisioned(IpPbxServices.ConfigDataStore, installationStates);
                logger.Verbose("IsCdsProvisioned: {IsProvisioned}", isCdsCertificateProvisioned);
                var isLdapCertificateProvisioned = IsCertificateProvisioned(IpPbxServices.GlobalPhonebook, installationStates);
                logger.Verbose("IsLdapProvisioned: {IsProvisioned}", isLdapCertificateProvisioned);

                // Maybe the phone was booted when LDAPs was not ready. It doen't retry to connect to LDAP server.
                // -> Send notification to update configuration
                if (isLdapCertificateProvisioned)
                {
                    // Runs synchronously inside the task; a failure is only logged and the
                    // remaining steps still run.
                    NotifyLdapConfigurationChangedAsync();
                }

                // Detect autodetection flag. In case this certificate is not provisioning in the update mechanism
                // the flag is false. However in this case we do not need to update the prov url via autodetection.
                if (isCdsCertificateProvisioned)
                {
                    UpdateProvisioningUrlAsync();
                }

                // Runs when at least one certificate is installed, e.g. LDAP installed with CDS
                // still pending still triggers the notify-and-poll step.
                if (isLdapCertificateProvisioned || isCdsCertificateProvisioned)
                {
                    // CDS has no mechanism to propagate necessary DCF changes to all devices. E.g. changing LDAP certificate requires a restart.
                    // The restart must also occur in case this certificate is not update via IPPBX update mechanism.
                    await NotifyDcfProvisioningUrlChangedAsync(provisioningProtocol, cancellationToken);
                }

                // Returns Ok whenever the steps complete; their failures appear only in the log.
                return Result.Ok();
            }, cancellationToken);
        }

        private void NotifyLdapConfigurationChangedAsync()
        {
            logger.Verbose("NotifyLdapConfigurationChangedAsync");
            var result = libManagerAccess.DoWithLibManager((libManager) =>
            {
                libManager.GetDcfFacade().UpdateLdapConfiguration();
                return Result.Ok();
            });

            if (result.IsFailed)
            {
                logger.Error("NotifyLdapConfigurationChangedAsync failed");
            }
        }

        private Task NotifyDcfProvisioningUrlChangedAsync(DcfProvisioningProtocol provisioningProtocol, CancellationToken cancellationToken)
        {
            logger.Verbose("NotifyDcfProvisioningUrlChangedAsync");
            return Task.Run(async () =>
            {
                // NotifyAllDcfPhones reports whether any phone was notified; false skips polling,
                // since there is nothing to wait for.
                var notifyResult = libManagerAccess.DoWithLibManager<bool>((libManager) =>
                {
                    var notified = libManager.GetDcfFacade().NotifyAllDcfPhones();
                    return Result.Ok(notified);
                });

                if (notifyResult.IsFailed)
                {
                    logger.Error("NotifyDcfProvisioningUrlChangedAsync failed. Manual interaction for DCF phones (e.g. restart) might be required.");
                    return;
                }

                if (!notifyResult.Value)
                {
                    logger.Information("No DCF devices notified -> skip polling DCF provisioning state.");
                    return;
                }

                // Three outcomes follow: a failed query, every phone on the expected protocol
                // (true), or still pending after the last attempt (false).
                var result = await PollDcfProvisioningState(cancellationToken, provisioningProtocol);
                if (result.IsFailed)
                {
                    logger.Error("Could not detect DCF provisioning state. Manual interaction for DCF phones (e.g. restart) might be required.");
                    return;
                }

                if (result.Value)
                {
                    logger.Information("Successfully re-provisioned connected DCF devices.");
                }
                else
                {
                    logger.Warning("Could not re-provision all connected DCF devices. Manual interaction (e.g. restart) might be required.");
                }
            }, cancellationToken);
        }

        private void UpdateProvisioningUrlAsync()
        {
            logger.Verbose("UpdateProvisioningUrlAsync");
            var result = libManagerAccess.DoWithLibManager((libManager) =>
            {
                // Both calls share one DoWithLibManager invocation, so an exception while setting
                // the flag skips the autodetection and is reported as one failure.
                var dcfFacade = libManager.GetDcfFacade();
                dcfFacade.SetAutoDetectUrlFlag(true);
                dcfFacade.SetProvisioningUrlByAutoDetection();
                return Result.Ok();
            });

            if (result.IsFailed)
            {
                logger.Error("UpdateProvisioningUrlAsync failed");
            }
        }

        /// <summary>
        /// A state other than Installed, such as one still pending, counts as not provisioned.
        /// </summary>
        private static bool IsCertificateProvisioned(IpPbxServices ipPbxService, IDictionary<string, InstallationState> installationStates)
        {
            // A missing key also yields false, so a service absent from the dictionary is treated
            // like one not yet installed.
            return installationStates.TryGetValue(ipPbxService.ToString(), out InstallationState installationState)
                   && installationState == InstallationState.Installed;
        }

        /// <summary>
        /// Each attempt waits 10 seconds before querying, and the loop ends after the fourth
        /// attempt: retryCount reaches 4 and 4 &lt;= 3 fails, so a pending state lasts up to about
        /// 40 seconds before Ok(false). Cancellation during Task.Delay throws from the await, while
        /// cancellation seen at the loop condition returns Ok(false).
        /// </summary>
        private async Task<Result<bool>> PollDcfProvisioningState(CancellationToken cancellationToken, DcfProvisioningProtocol provisioningProtocol)
        {
            logger.Verbose("Poll DCF provisioning state for expected provisioning protocol '{ProvisioningProtocol}'", provisioningProtocol);
            int retryCount = 0;
            do
            {
                retryCount++;
                logger.Verbose("Retry count {RetryCount}", retryCount);
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);

                var result = libManagerAccess.DoWithLibManager<bool>((libManager) =>
                {
                    var parameters = new IpPbx.Configuration.Model.Parameters.UserDcfDeviceQueryParameters
                    {
                        DcfDeviceType = DcfDeviceType.Phone
                    };
                    ProvisioningProtocol cdsProtocol = ToCdsProvisionigPrototol(provisioningProtocol);
                    var devices = libManager.GetDcfFacade().GetUserDcfDevices(parameters, out int _);
                    // Not provisioned phones might be represented without a phone ID
                    var isDcfProvisioningPending = devices.Any(phone => !string.IsNullOrWhiteSpace(phone.PhoneID) && phone.ProvisioningProtocol != cdsProtocol);

                    return Result.Ok(isDcfProvisioningPending);
                });

                if (result.IsFailed)
                {
                    return Result.Fail("Could not detect DCF provisioning state");
                }

                if (!result.Value)
                {
                    return Result.Ok(true); // re-provisioning done
                }

            } while (retryCount <= 3 && !cancellationToken.IsCancellationRequested);

            return Result.Ok(false);
        }

        /// <summary>
        /// Maps the adapter's protocol enum onto the library's; any value outside the three named
        /// cases falls back to Http.
        /// </summary>
        private static ProvisioningProtocol ToCdsProvisionigPrototol(DcfProvisioningProtocol protocol)
        {
            switch (protocol)
            {
                case DcfProvisioningProtocol.Http:
                    return ProvisioningProtocol.Http;

                case DcfProvisioningProtocol.Https:
                    return ProvisioningProtocol.Https;

                case DcfProvisioningProtocol.Tftp:
                    return ProvisioningProtocol.Tftp;

                default:
                    return ProvisioningProtocol.Http;
            }
        }
    }
}
