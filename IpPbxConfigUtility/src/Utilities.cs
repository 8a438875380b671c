/*
 * Configures a Windows host for a set of services: opens Windows Firewall for their executables or
 * for given ports, writes DCOM launch and access descriptors to the registry, looks up install
 * paths through Windows Installer, and grants a service account access to a certificate's private
 * key file. Firewall setup uses INetFwPolicy2 (AddFirewallExceptionsVista, which replaces every
 * rule in FirewallRuleGroup) or INetFwMgr (AddFirewallExceptionsXP). Both read
 * FirewallRelevantServices, so it must be set first. Progress and errors go out through the
 * TraceMessage event, and nothing is logged when no handler is attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using IpPbxConfigurationEngine;
using Microsoft.Win32;
using WindowsFirewall;
using WindowsInstaller;
using Environment = System.Environment;
using File = System.IO.File;

namespace IpPbxConfigUtility
{
    /// <summary>
    /// The only instance state is the two firewall settings and the TraceMessage subscribers. Each
    /// method opens its own COM objects, registry keys, certificate store or service controllers,
    /// and closes the keys, store and controllers it opens before returning.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Name of the value under HKLM\Software\Microsoft\OLE that
        /// CheckAndSetMachineWideDCOMLimits reads, extends and writes back as binary.
        /// </summary>
        private const string MachineLaunchRestrictionKeyName = "MachineLaunchRestriction";

        #region Events
        /// <summary>
        /// Message to be shown in log file
        /// </summary>
        public event EventHandler<LogMessageEventArgs> TraceMessage;
        #endregion

        /// <summary>
        /// Comma-separated service names. Empty entries are dropped and each remaining name is
        /// trimmed before lookup. Both firewall routes split it directly, so it must be non-null
        /// before either runs.
        /// </summary>
        public string FirewallRelevantServices { get; set; }

        /// <summary>
        /// Grouping stamped on every firewall rule this class creates. The Vista route deletes
        /// every rule in this group, compared ignoring case, before re-adding rules, and then
        /// enables the group for the domain and private profiles.
        /// </summary>
        public string FirewallRuleGroup { get; set; }

        #region Methods

        #region Public methods

        /// <summary>
        /// Any major version of 6 or higher counts. For example, 6.0, 6.1 and 10.0 return true,
        /// while 5.1 returns false.
        /// </summary>
        public bool IsWindowsVistaOrNewer()
        {
            var isVistaOrNewer = Environment.OSVersion.Version.Major >= 6;
            LogMessage(TraceEventType.Verbose, "OS version: {0}. Vista or newer", Environment.OSVersion.VersionString);
            return isVistaOrNewer;
        }

        /// <summary>
        /// True for 5.1 and later. 5.0 fails because its minor is 0, 5.1 and 5.2 pass on the minor
        /// check, and any major above 5 passes outright. The result picks the default DCOM
        /// descriptors and the local access right.
        /// </summary>
        public bool IsWindowsXPOrNewer()
        {
            var isXPOrNewer = Environment.OSVersion.Version.Major > 5 ||
                (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor > 0);
            LogMessage(TraceEventType.Verbose, "OS version: {0}. XP or newer", Environment.OSVersion.VersionString);
            return isXPOrNewer;
        }

        /// <summary>
        /// Opens HKLM in the 64-bit view by default, so a 32-bit process reaches the same keys a
        /// 64-bit one would instead of the redirected ones. The caller owns the returned key and
        /// must dispose it.
        /// </summary>
        public static RegistryKey OpenLocalMachineRegistry(RegistryView view = RegistryView.Registry64)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Same as LogMessage but also attaches the exception to the event arguments. It is
        /// protected so derived classes can report through the same event.
        /// </summary>
        protected void LogException(TraceEventType eventType, Exception exception, string message, params object[] arguments)
        {
            // Returning here skips all string.Format work when nobody listens, so a malformed
            // format string only matters once a handler is attached.
            if (TraceMessage == null)
            {
                return;
            }

            // With no extra arguments, the params array is empty rather than null, so the message
            // still passes through string.Format. Only an explicit null array skips formatting.
            var messageEventArgs = new LogMessageEventArgs
            {
                TraceEventType = eventType,
                MethodName = GetMethodName(0),
                Message = arguments != null ?
                    string.Format(CultureInfo.InvariantCulture, message, arguments) :
                    message,
                Exception = exception,
            };
            TraceMessage(this, messageEventArgs);
        }

        /// <summary>
        /// Walks the current stack. Frame 0 is GetMethodName itself, so skipFrames + 1 picks the
        /// frame skipFrames levels above it; for example, 0 gives the method that called
        /// GetMethodName.
        /// </summary>
        private static string GetMethodName(int skipFrames)
        {
            return new StackTrace(true).GetFrame(skipFrames + 1).GetMethod().Name;
        }

        /// <summary>
        /// Raises TraceMessage with the level, the resolved method name and the text. The text is
        /// treated as a composite format string whenever arguments are passed.
        /// </summary>
        private void LogMessage(TraceEventType eventType, string message, params object[] arguments)
        {
            if (TraceMessage == null)
            {
                return;
            }

            var messageEventArgs = new LogMessageEventArgs
            {
                TraceEventType = eventType,
                MethodName = GetMethodName(0),
                Message = arguments != null ?
                    string.Format(CultureInfo.InvariantCulture, message, arguments) :
                    message,
            };
            TraceMessage(this, messageEventArgs);
        }

        /// <summary>
        /// Returns false only when reading the active profiles fails with the single COM error code
        /// checked below; every other COM error propagates. Order matters: blocked-outbound check,
        /// group cleanup, per-service rules, then the group is enabled.
        /// </summary>
        public bool AddFirewallExceptionsVista()
        {
            // The true argument makes GetTypeFromProgID throw if the ProgID is not registered, so
            // the null check catches only an object that does not implement INetFwPolicy2.
            var firewallPolicy = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2", true)) as INetFwPolicy2;
            if (firewallPolicy == null)
                throw new NullReferenceException("Could not create instance of Windows Firewall Policy API");

            int currentProfiles;

            try
            {
                // Bitmask of the active profiles, tested bit by bit in
                // CheckOutboundTrafficBlockedRule.
                currentProfiles = firewallPolicy.CurrentProfileTypes;
            }
            catch (COMException e)
            {
                // Only this HRESULT is downgraded to a logged warning and a false result. Anything
                // else is rethrown unchanged.
                if (e.ErrorCode == -2147023143)
                {
                    LogException(TraceEventType.Warning, e, "Cannot configure Windows Firewall rules. Maybe the Windows Firewall is deactivated.");
                    return false;
                }

                throw;
            }

            // Checked before any rule is touched. When true, outbound allow rules are added
            // alongside the inbound ones.
            var outboundTrafficBlocked = CheckOutboundTrafficBlockedRule(currentProfiles, firewallPolicy);

            // Clearing the whole group first means a rerun leaves one set of rules per service
            // instead of duplicates. It also drops rules for services that are no longer listed or
            // installed.
            firewallPolicy = RemoveAllExistingVelvodexWareRules(firewallPolicy);

            // Each item is (executable path, display name). Services that are not installed
            // contribute nothing.
            foreach (var firewallRelevantData in GetRelevantFirewallData())
            {
                AddFireWallRules(firewallRelevantData.Item1, firewallRelevantData.Item2, outboundTrafficBlocked, firewallPolicy);
            }

            // Profile flags are distinct bits, so adding domain and private equals OR-ing them.
            // The public profile is not part of this mask.
            firewallPolicy.EnableRuleGroup((int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN + (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, FirewallRuleGroup, true);
            return true;
        }

        /// <summary>
        /// Resolves each listed service to its executable path and display name, in list order. For
        /// example, "A, B,,C" yields lookups for A, B and C. A service missing on the machine is
        /// skipped without a log entry.
        /// </summary>
        private IList<Tuple<string, string>> GetRelevantFirewallData()
        {
            var firewallRelevantData = new List<Tuple<string, string>>();
            foreach (var relevantService in FirewallRelevantServices.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Disposed after each entry, so no controller handle outlives its own lookup.
                using (var service = new ServiceController(relevantService.Trim()))
                {
                    if (!service.IsInstalled())
                    {
                        continue;
                    }

                    var tuple = new Tuple<string, string>(service.GetPath(), service.DisplayName);
                    firewallRelevantData.Add(tuple);
                }
            }

            return firewallRelevantData;
        }

        /// <summary>
        /// Hands back the same policy object it received, after removing every rule whose Grouping
        /// equals FirewallRuleGroup ignoring case.
        /// </summary>
        private INetFwPolicy2 RemoveAllExistingVelvodexWareRules(INetFwPolicy2 firewallPolicy)
        {
            // Names are collected first and removed in a second loop so the Rules collection is
            // not modified while it is being enumerated.
            var cleanupRule = new List<string>();
            foreach (INetFwRule rule in firewallPolicy.Rules)
            {
                if (string.Compare(rule.Grouping, FirewallRuleGroup, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    cleanupRule.Add(rule.Name);
                }
            }

            foreach (var name in cleanupRule)
            {
                firewallPolicy.Rules.Remove(name);
            }

            return firewallPolicy;
        }

        /// <summary>
        /// Returns true if any active profile among domain, private and public has Block as its
        /// default outbound action. For example, if private is active and blocks while public is
        /// active and allows, the result is true. Inactive profiles are ignored even if they block.
        /// </summary>
        private bool CheckOutboundTrafficBlockedRule(int currentProfiles, INetFwPolicy2 firewallPolicy)
        {
            var outboundTrafficBlocked = false;
            if ((currentProfiles & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN) != 0)
            {
                outboundTrafficBlocked |= firewallPolicy.DefaultOutboundAction[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN] ==
                                          NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
            }

            if ((currentProfiles & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE) != 0)
            {
                outboundTrafficBlocked |= firewallPolicy.DefaultOutboundAction[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE] ==
                                          NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
            }

            if ((currentProfiles & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC) != 0)
            {
                outboundTrafficBlocked |= firewallPolicy.DefaultOutboundAction[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC] ==
                                          NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
            }

            return outboundTrafficBlocked;
        }

        /// <summary>
        /// Creates up to four allow rules for one executable, named "&lt;displayName&gt;
        /// (&lt;TCP|UDP&gt;-&lt;In|Out&gt;)". With outbound allowed, only "My Service (TCP-In)" and
        /// "My Service (UDP-In)" are made; with outbound blocked, the two Out rules follow as well.
        /// </summary>
        private void AddFireWallRules(string path, string displayName, bool outboundTrafficBlocked, INetFwPolicy2 firewallPolicy)
        {
            // if outbound traffic is allowed we do not need outbound rules
            var rulePresent = new[] {
             new RulePresence { Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN, Present = false },
             new RulePresence { Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN, Present = false },
             new RulePresence { Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, Present = !outboundTrafficBlocked },
             new RulePresence { Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, Present = !outboundTrafficBlocked },
            };

            // Present = true means the entry is skipped. The inbound entries are set to false
            // literally, so they are created on every call.
            foreach (var firewallConfiguration in rulePresent)
            {
                if (firewallConfiguration.Present)
                {
                    continue;
                }

                var ruleName = string.Format(CultureInfo.InvariantCulture, "{0} ({1}-{2})", displayName,
                    firewallConfiguration.Protocol == NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP ? "TCP" : "UDP",
                    firewallConfiguration.Direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN ? "In" : "Out");
                // Every rule targets the domain and private profiles, the same mask the caller
                // uses when enabling the group.
                FirewallAddAllowedRule(firewallPolicy, (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN + (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, ruleName, path, firewallConfiguration.Protocol, firewallConfiguration.Direction);
            }
        }

        /// <summary>
        /// Returns the active-profile bitmask cast to the enum, so the value can hold several bits
        /// at once. Returns 0 when a COMException occurs.
        /// </summary>
        public NET_FW_PROFILE_TYPE2_ GetFirewallCurrentProfile()
        {
            try
            {
                var currentFirewallPolicy = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2", true)) as INetFwPolicy2;
                return (NET_FW_PROFILE_TYPE2_)currentFirewallPolicy.CurrentProfileTypes;
            }
            catch (COMException ex)
            {
                LogException(TraceEventType.Warning, ex, "Error while reading the current firewall profile type");
            }
            // Reached only after a COMException has been logged; other exception types propagate
            // to the caller.
            return 0;
        }

        /// <summary>
        /// Adds one inbound TCP allow rule for the given local ports on the domain and private
        /// profiles. Unlike the Vista route, nothing is removed first. Because the rule carries
        /// FirewallRuleGroup, the next AddFirewallExceptionsVista call deletes it along with the
        /// rest of the group.
        /// </summary>
        public void AddFirewallPortException(string ruleName, string ports)
        {
            var firewallPolicy = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2", true)) as INetFwPolicy2;

            var fireWallRule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule", true)) as INetFwRule;
            if (fireWallRule == null)
                throw new NullReferenceException("Could not create instance of HNetCfg.FWRule");

            fireWallRule.Profiles = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN + (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE;
            fireWallRule.Name = ruleName;
            fireWallRule.Grouping = FirewallRuleGroup;
            fireWallRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            fireWallRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            // The ports string is passed through as given, so its syntax is whatever the firewall
            // accepts for LocalPorts.
            fireWallRule.LocalPorts = ports;
            fireWallRule.LocalAddresses = "*";
            fireWallRule.RemotePorts = "*";
            fireWallRule.RemoteAddresses = "*";
            fireWallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            fireWallRule.Enabled = true;

            // Adding to Rules commits the rule to the live policy; there is no separate save step.
            firewallPolicy.Rules.Add(fireWallRule);

            LogMessage(TraceEventType.Information, "Added firewall rule for port '{0}', allow protocol '{1}', direction '{2}'", fireWallRule.LocalPorts, (NET_FW_IP_PROTOCOL_)fireWallRule.Protocol, fireWallRule.Direction);
        }

        /// <summary>
        /// Builds one program-scoped allow rule. Matching is by ApplicationName with every port and
        /// address open, for the given protocol, direction and profile mask.
        /// </summary>
        private void FirewallAddAllowedRule(INetFwPolicy2 firewallPolicy, int profiles, string ruleName, string applicationPath,
                NET_FW_IP_PROTOCOL_ protocol, NET_FW_RULE_DIRECTION_ direction)
        {
            var firewallRule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule", true)) as INetFwRule;
            firewallRule.Profiles = profiles;
            firewallRule.Name = ruleName;
            firewallRule.ApplicationName = applicationPath;
            firewallRule.Grouping = FirewallRuleGroup;
            firewallRule.Protocol = (int)protocol;
            firewallRule.Direction = direction;
            firewallRule.LocalPorts = "*";
            firewallRule.LocalAddresses = "*";
            firewallRule.RemotePorts = "*";
            firewallRule.RemoteAddresses = "*";
            firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            firewallRule.Enabled = true;

            firewallPolicy.Rules.Add(firewallRule);

            LogMessage(TraceEventType.Information, "Added firewall rule for '{0}', allow protocol '{1}', direction '{2}'", applicationPath, protocol,
                        direction);
        }

        /// <summary>
        /// Pre-Vista route. It makes sure the SharedAccess service is enabled and running, then
        /// adds each listed service that is installed and enabled as an authorized application of
        /// the current profile. Finally, it puts SharedAccess back into the state it was found in.
        /// </summary>
        public void AddFirewallExceptionsXP()
        {
            // Declared outside the try so the finally block can restore and dispose it.
            ServiceController sharedAccessService = null;
            // These flags record only what this method changed, so the finally block undoes
            // exactly those changes and nothing else.
            var isSharedAccessRunning = false;
            var isSharedAccessDisabled = false;
            try
            {
                sharedAccessService = new ServiceController("SharedAccess");
                // Enable SharedAccess service if disabled to be able to configure firewall
                if (!sharedAccessService.IsEnabled())
                {
                    // Demand start lets the service be started below. The flag makes the finally
                    // block set it back to Disabled.
                    sharedAccessService.SetStartType(ServiceStartType.ServiceDemandStart);
                    isSharedAccessDisabled = true;
                }

                // Start SharedAccess service if not started. Wait a bit until service is up and running
                if (sharedAccessService.Status != ServiceControllerStatus.Running)
                {
                    // Setting the flag here marks the service as started by this method, which
                    // makes the finally block stop it again.
                    sharedAccessService.StartAndWait();
                    Thread.Sleep(2000);
                    isSharedAccessRunning = true;
                }

                // Created only after SharedAccess is running, since the manager is used to reach
                // the current profile's authorized application list.
                var firewallManager = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr", true)) as INetFwMgr;
                var firewallRelevantServices = FirewallRelevantServices.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // Looked up once, without the throw flag, and instantiated once per service below.
                var fireWallAuthorizedApplicationType = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication");

                foreach (var relevantService in firewallRelevantServices)
                {
                    // As on the Vista path, each name is trimmed. Services that are disabled are
                    // skipped as well as those not installed.
                    using (var service = new ServiceController(relevantService.Trim()))
                    {
                        // Unlike the Vista route, disabled services are skipped as well. The log
                        // line shows the untrimmed name.
                        if (!service.IsInstalled() || !service.IsEnabled())
                        {
                            LogMessage(TraceEventType.Information, "Service '{0}' either not installed or disabled. Do not add firewall exception", relevantService);
                            continue;
                        }

                        // Each entry lets the service executable accept traffic from any remote
                        // address in every scope, listed under the service's display name.
                        var firewallApplication = Activator.CreateInstance(fireWallAuthorizedApplicationType) as INetFwAuthorizedApplication;
                        firewallApplication.Enabled = true;
                        firewallApplication.Name = service.DisplayName;
                        firewallApplication.ProcessImageFileName = service.GetPath();
                        firewallApplication.RemoteAddresses = "*";
                        firewallApplication.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                        firewallManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(firewallApplication);

                        LogMessage(TraceEventType.Verbose, "Service '{0}' allowed incoming network traffic", relevantService);
                    }
                }
            }
            finally
            {
                // Restores the start type first, then stops the service if this method started it.
                // The controller is disposed whenever it was created, even after an exception.
                if (sharedAccessService != null)
                {
                    if (isSharedAccessDisabled)
                    {
                        sharedAccessService.SetStartType(ServiceStartType.ServiceDisabled);
                    }
                    if (isSharedAccessRunning)
                    {
                        sharedAccessService.Stop();
                    }
                    sharedAccessService.Dispose();
                }
            }
        }

        /// <summary>
        /// Convenience overload that never grants remote activation.
        /// </summary>
        public void SetApplicationDCOMPermissions(string applicationId, IdentityReference windowsAccount, bool grantLocalLaunch,
                                                  bool grantLocalActivation, bool grantLocalAccess)
        {
            SetApplicationDCOMPermissions(applicationId, windowsAccount, grantLocalLaunch, grantLocalActivation, grantLocalAccess, false);
        }

        /// <summary>
        /// Adds Allow entries for windowsAccount to the LaunchPermission and AccessPermission
        /// descriptors under HKCR\AppID\&lt;applicationId&gt; and writes them back as binary
        /// values. applicationId is used as the subkey name verbatim, so it must match the key's
        /// own braces; only the log text strips them.
        /// </summary>
        public void SetApplicationDCOMPermissions(string applicationId, IdentityReference windowsAccount, bool grantLocalLaunch,
                                                  bool grantLocalActivation, bool grantLocalAccess, bool grantRemoteActivation)
        {
            // The parameter name given to the exception is the method's signature text taken from
            // the stack, not the parameter's own name.
            if (windowsAccount == null)
            {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            // Log-friendly form of the id; for example, "{AB-12}" becomes "AB-12".
            var appIdAsString = FormatAppId(applicationId);
            LogMessage(TraceEventType.Verbose, "AppId: '{0}' / Account: '{1}' / Launch: {2} / Activation: {3} / Access: {4} / RemoteActivation: {5}", appIdAsString,
                string.IsNullOrWhiteSpace(windowsAccount.Value) ? "empty" : windowsAccount.Value, grantLocalLaunch, grantLocalActivation, grantLocalAccess, grantRemoteActivation);

            RegistryKey registryApplicationKey = null;
            try
            {
                // Read current permissions
                registryApplicationKey = ReadCurrentPermissions(applicationId);

                // Set new permissions
                var launchActivationRestriction = SetLaunchPermission(registryApplicationKey);
                // Both descriptors are built and every ACE is added before anything is written. A
                // failure in the account translation below therefore leaves the registry values
                // untouched.
                var accessRestriction = SetAccessPermission(registryApplicationKey);

                // Translate throws for an account that cannot be mapped to a SID.
                var securityId = (SecurityIdentifier)windowsAccount.Translate(typeof(SecurityIdentifier));

                AddLocalLaunchAndActivationPermission(grantLocalLaunch, grantLocalActivation, grantRemoteActivation, launchActivationRestriction,
                    securityId);

                if (grantLocalAccess)
                {
                    GrantLocalAccessPermission(accessRestriction, securityId);
                }

                // Remote activation alone adds no ACE in AddLocalLaunchAndActivationPermission. It
                // still causes LaunchPermission to be rewritten, carrying only what
                // SetLaunchPermission put into the descriptor.
                if (grantLocalLaunch || grantLocalActivation || grantRemoteActivation)
                {
                    LogMessage(TraceEventType.Verbose, "Setting registry value for LaunchPermission");
                    // BinaryLength sizes the buffer exactly for GetBinaryForm, which writes the
                    // self-relative descriptor starting at offset 0.
                    var descriptorBinaryForm = new byte[launchActivationRestriction.BinaryLength];
                    launchActivationRestriction.GetBinaryForm(descriptorBinaryForm, 0);
                    registryApplicationKey.SetValue("LaunchPermission", descriptorBinaryForm);
                }

                // This early return still runs the finally block, which closes the key.
                if (!grantLocalAccess)
                {
                    return;
                }

                LogMessage(TraceEventType.Verbose, "Setting registry value for AccessPermission");
                var binaryForm = new byte[accessRestriction.BinaryLength];
                accessRestriction.GetBinaryForm(binaryForm, 0);
                registryApplicationKey.SetValue("AccessPermission", binaryForm);
            }
            catch (SecurityException ex)
            {
                // Only SecurityException is logged here. The Win32Exception for a missing key and
                // account-mapping errors pass through without a log entry.
                LogException(TraceEventType.Error, ex, "Error while setting DCOM permissions of '{0}'", applicationId);
                throw;
            }
            finally
            {
                if (registryApplicationKey != null)
                {
                    registryApplicationKey.Close();
                }
            }
        }

        /// <summary>
        /// Adds one combined Allow ACE only when local launch or local activation is requested;
        /// remote activation is folded into that ACE and does nothing on its own. For example,
        /// launch plus local activation gives 1|2|8 = 11, and adding remote activation gives 27.
        /// </summary>
        private void AddLocalLaunchAndActivationPermission(bool grantLocalLaunch, bool grantLocalActivation, bool grantRemoteActivation,
                                                             CommonSecurityDescriptor launchActivationRestriction, SecurityIdentifier securityId)
        {
            if ((grantLocalLaunch || grantLocalActivation))
            {
                var permissions = (int)ComRights.Execute;
                if (grantLocalLaunch)
                {
                    LogMessage(TraceEventType.Verbose, "Adding permission: LocalLaunch (ExecuteLocal)");
                    permissions = permissions | (int)ComRights.ExecuteLocal;
                }

                if (grantRemoteActivation)
                {
                    LogMessage(TraceEventType.Verbose, "Adding permission: RemoteActivation (ActivateRemote)");
                    permissions = permissions | (int)ComRights.ActivateRemote;
                }

                if (grantLocalActivation)
                {
                    LogMessage(TraceEventType.Verbose, "Adding permission: LocalActivation (ActivateLocal)");
                    permissions = permissions | (int)ComRights.ActivateLocal;
                }

                launchActivationRestriction.DiscretionaryAcl.AddAccess(AccessControlType.Allow, securityId, permissions,
                                InheritanceFlags.None, PropagationFlags.None);
            }
        }

        /// <summary>
        /// Opens HKCR\AppID\&lt;applicationId&gt; for writing, and the caller must close the
        /// returned key. A missing key raises Win32Exception instead of returning null.
        /// </summary>
        private static RegistryKey ReadCurrentPermissions(string applicationId)
        {
            var appIdRegistryPath = string.Format(CultureInfo.InvariantCulture, "AppID\\{0}", applicationId);
            var registryApplicationKey = Registry.ClassesRoot.OpenSubKey(appIdRegistryPath, true);
            if (registryApplicationKey == null)
            {
                throw new Win32Exception(string.Format(CultureInfo.InvariantCulture, "Could not open registry key HKCR\\{0} for writing", appIdRegistryPath));
            }
            return registryApplicationKey;
        }

        /// <summary>
        /// Used for logging only. Null or whitespace becomes "empty"; otherwise every brace is
        /// removed, for example "{AB-12}" becomes "AB-12".
        /// </summary>
        private static string FormatAppId(string applicationId)
        {
            var appIdAsString = "empty";
            if (string.IsNullOrWhiteSpace(applicationId))
            {
                return appIdAsString;
            }

            appIdAsString = applicationId.Replace("{", string.Empty);
            appIdAsString = appIdAsString.Replace("}", string.Empty);
            return appIdAsString;
        }

        /// <summary>
        /// Grants Execute plus ExecuteLocal, 1|2 = 3, on XP or newer, or Execute alone, 1, on older
        /// systems, as one Allow ACE in the access descriptor.
        /// </summary>
        private void GrantLocalAccessPermission(CommonSecurityDescriptor accessRestriction, SecurityIdentifier securityId)
        {

            int permissions = (int)ComRights.Execute;

            if (IsWindowsXPOrNewer())
            {
                LogMessage(TraceEventType.Verbose, "Adding permission: LocalAccess (ExecuteLocal)");
                permissions = permissions | (int)ComRights.ExecuteLocal;
            }
            else
            {
                LogMessage(TraceEventType.Verbose, "Adding permission: LocalAccess (Execute)");
            }


            accessRestriction.DiscretionaryAcl.AddAccess(AccessControlType.Allow, securityId, permissions,
                InheritanceFlags.None, PropagationFlags.None);
        }

        /// <summary>
        /// One candidate rule for AddFireWallRules: protocol, direction, and whether it is skipped.
        /// </summary>
        private sealed class RulePresence
        {
            public NET_FW_IP_PROTOCOL_ Protocol { get; set; }

            public NET_FW_RULE_DIRECTION_ Direction { get; set; }

            public bool Present { get; set; }
        }

        /// <summary>
        /// Bit values of the COM access mask used in the launch and access descriptors. Members are
        /// combined with | or +, which give the same result because each member is a separate bit.
        /// </summary>
        [Flags]
        private enum ComRights
        {
            Execute = 1,
            ExecuteLocal = 2,
            ExecuteRemote = 4,
            ActivateLocal = 8,
            ActivateRemote = 16
        }

        /// <summary>
        /// Only builds the descriptor; the caller writes it. An existing AccessPermission value is
        /// parsed and given an extra Administrators ACE of Execute|ExecuteLocal|ActivateLocal = 11.
        /// Otherwise a default descriptor is built from SDDL chosen by the XP check.
        /// </summary>
        private CommonSecurityDescriptor SetAccessPermission(RegistryKey regKeyApp)
        {
            CommonSecurityDescriptor accessRestriction;
            object accessPermission = regKeyApp.GetValue("AccessPermission");
            if (accessPermission == null)
            {
                // The constructor flags mean container = true and directory object = false, the
                // same as every other descriptor in this class.
                accessRestriction = new CommonSecurityDescriptor(true, false,
                                IsWindowsXPOrNewer() ? "O:BAG:BAD:(A;;CCDC;;;BA)" : "O:BAG:BAD:(A;;CC;;;BA)");
            }
            else
            {
                // The cast expects the stored value to be REG_BINARY; any other kind throws
                // InvalidCastException.
                accessRestriction = new CommonSecurityDescriptor(true, false, (byte[])accessPermission, 0);
                accessRestriction.DiscretionaryAcl.AddAccess(AccessControlType.Allow,
                                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), (int)ComRights.ActivateLocal | (int)ComRights.ExecuteLocal | (int)ComRights.Execute,
                                InheritanceFlags.None,
                                PropagationFlags.None);
            }
            return accessRestriction;
        }

        /// <summary>
        /// Same pattern as SetAccessPermission, applied to LaunchPermission, with its own default
        /// SDDL for XP or newer.
        /// </summary>
        private CommonSecurityDescriptor SetLaunchPermission(RegistryKey regKeyApp)
        {
            CommonSecurityDescriptor launchActivationRestriction;
            object launchPermission = regKeyApp.GetValue("LaunchPermission");
            if (launchPermission == null)
            {
                launchActivationRestriction = new CommonSecurityDescriptor(true, false,
                                IsWindowsXPOrNewer() ? "O:BAG:BAD:(A;;CCDCSW;;;BA)" : "O:BAG:BAD:(A;;CC;;;BA)");
            }
            else
            {
                launchActivationRestriction = new CommonSecurityDescriptor(true, false, (byte[])launchPermission, 0);
                launchActivationRestriction.DiscretionaryAcl.AddAccess(AccessControlType.Allow,
                                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), (int)ComRights.ActivateLocal | (int)ComRights.ExecuteLocal | (int)ComRights.Execute,
                                InheritanceFlags.None,
                                PropagationFlags.None);
            }
            return launchActivationRestriction;
        }

        /// <summary>
        /// Ensures MachineLaunchRestriction is a binary descriptor that also grants Authenticated
        /// Users Execute, ActivateLocal and ActivateRemote, 1 + 8 + 16 = 25. A stored binary value
        /// is extended, and a value of any other kind is replaced by a built-in default plus that
        /// ACE. A binary value that reads back as null leaves the registry unchanged.
        /// </summary>
        public void CheckAndSetMachineWideDCOMLimits()
        {
            LogMessage(TraceEventType.Information, "Checking and configuring machine-wide DCOM limits...");

            RegistryKey registryOleKey = null;
            try
            {
                // In HKLM\Software\Microsoft\OLE there is a key needed to be set to avoid
                // AppID HRESULT problems in recent and future versions of Windows.
                // HKLM\Software\Microsoft\OLE must contain REG_BINARY "MachineLaunchRestriction" that allows Blocking Remote Activation User Group:
                registryOleKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\OLE", true);
                // A missing OLE key is logged and treated as nothing to do, not as an error.
                if (registryOleKey == null)
                {
                    LogMessage(TraceEventType.Warning, "Windows standard registry key 'HKLM\\Software\\Microsoft\\OLE' does not exist. Nothing to do.");
                    return;
                }

                var machineLunchRestrictionType = registryOleKey.GetValueKind(MachineLaunchRestrictionKeyName);
                if (machineLunchRestrictionType != RegistryValueKind.Binary)
                {
                    var message = string.Format(CultureInfo.InvariantCulture,
                        "Registry value 'HKLM\\Software\\Microsoft\\OLE\\{0}' has wrong type '{1}'. Value will be rewritten", MachineLaunchRestrictionKeyName,
                        machineLunchRestrictionType);
                    LogMessage(TraceEventType.Warning, message);
                }

                // Stays null only when the kind is Binary but the value reads back as null, which
                // ends the method without writing.
                CommonSecurityDescriptor currentSdbinaryFormOle = null;
                if (machineLunchRestrictionType == RegistryValueKind.Binary)
                {
                    // read current value
                    var binaryValue = (byte[])registryOleKey.GetValue(MachineLaunchRestrictionKeyName, null);

                    if (binaryValue != null)
                    {
                        currentSdbinaryFormOle = new CommonSecurityDescriptor(true, false, binaryValue, 0);
                    }
                }
                else
                {
                    // create new setting based on old IpXConf logic
                    currentSdbinaryFormOle = new CommonSecurityDescriptor(true, false,
                        "O:BAG:BAD:(A;;CCDCLCSWRP;;;BA)(A;;CCDCLCSWRP;;;S-1-5-32-562)");
                }

                if (currentSdbinaryFormOle == null)
                {
                    return;
                }

                // allowed Blocking Remote Activation (ie block)
                var sidAuthenticatedUser = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                // Added on top of whatever the descriptor already holds; the existing ACEs are
                // left as they are.
                currentSdbinaryFormOle.DiscretionaryAcl.AddAccess(AccessControlType.Allow, //Allow
                    sidAuthenticatedUser,
                    (int)ComRights.Execute + (int)ComRights.ActivateLocal + (int)ComRights.ActivateRemote,
                    InheritanceFlags.None,
                    PropagationFlags.None);

                // Writing a byte array makes SetValue store REG_BINARY, which also replaces a
                // value of the wrong kind.
                var newValue = new byte[currentSdbinaryFormOle.BinaryLength];
                currentSdbinaryFormOle.GetBinaryForm(newValue, 0);
                registryOleKey.SetValue(MachineLaunchRestrictionKeyName, newValue);
            }
            catch (SecurityException ex)
            {
                LogException(TraceEventType.Error, ex, "Error while setting DCOM machine limits");
                throw;
            }
            finally
            {
                if (registryOleKey != null)
                {
                    registryOleKey.Close();
                }
            }
        }

        /// <summary>
        /// Returns windows installation path based on upgrade code string.
        /// </summary>
        /// <param name="upgradeCode">Upgrade code string</param>
        /// <returns>Windows installation path or string empty if not installed</returns>
        public string GetInstallPathFromUpgradeCode(string upgradeCode)
        {
            // Stays empty when no product shares the upgrade code.
            var installationPath = string.Empty;

            var windowsInstaller = (Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
            var relatedProducts = windowsInstaller.RelatedProducts[upgradeCode];
            if (relatedProducts.Count > 0)
            {
                // When several products share the upgrade code, only the first one returned is
                // used.
                var productCode = relatedProducts[0];
                installationPath = windowsInstaller.ProductInfo[productCode, "InstallLocation"];
            }

            return installationPath;
        }

        /// <summary>
        /// Returns the windows installation path based on components.
        /// </summary>
        /// <param name="upgradeCode">Upgrade code string</param>
        /// <param name="componentId">Component GUID</param>
        /// <returns>Windows installation path or string empty if not installed</returns>
        public string GetMsiComponentPath(string upgradeCode, string componentId)
        {
            var windowsInstaller = (Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
            var relatedProducts = windowsInstaller.RelatedProducts[upgradeCode];
            // No related product gives an empty string. Otherwise the component path is resolved
            // for the first related product only.
            if (relatedProducts.Count == 0)
            {
                return string.Empty;
            }

            var productCode = relatedProducts[0];
            return windowsInstaller.ComponentPath[productCode, componentId];
        }

        /// <summary>
        /// Gives the named service's account ReadAndExecute on the private key file of the
        /// LocalMachine\My certificate with this thumbprint. Steps run in order: resolve the
        /// account, find exactly one certificate, locate its key file, then add the ACE. Ownership
        /// is taken once if the ACL write is refused.
        /// </summary>
        public void GrantServerCertificateAccess(string serviceName, string thumbprint)
        {
            NTAccount serviceAccount;
            using (var serviceController = new ServiceController(serviceName))
            {
                // A missing service stops the method before any store or file is touched.
                if (!serviceController.IsInstalled())
                {
                    throw new Exception("Service: IpPbxConnectSrv is not available");
                }

                serviceAccount = serviceController.GetAccount();
            }

            // Translated once and reused both for logging and for the file access rule.
            var securityIdentifier = serviceAccount.Translate(typeof(SecurityIdentifier));
            LogMessage(TraceEventType.Information, "Granting access to private key file for service '{0}' with identity '{1}'", serviceName,
                securityIdentifier);

            // get X509 certificate with thumbprint in Local Machine "My" store
            string privateKeyFileName = string.Empty;
            var store = new X509Store("My", StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                // Passing false for validOnly means expired or untrusted certificates still match.
                // Zero matches and several matches both abort.
                var certificateList = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                if (certificateList.Count != 1)
                {
                    LogMessage(TraceEventType.Error, "Cannot find server certificate");
                    throw new Exception("Cannot find server certificate");
                }

                // The key object is disposed once its container name has been read. A key type
                // other than the two handled, or a null key, leaves the file name empty.
                using (var privateKey = certificateList[0].GetRSAPrivateKey())
                {
                    switch (privateKey)
                    {
                        case System.Security.Cryptography.RSACryptoServiceProvider rsaCryptoServiceProvider:
                            privateKeyFileName = GetPrivateKeyFullPath(rsaCryptoServiceProvider.CspKeyContainerInfo.UniqueKeyContainerName);
                            break;
                        case System.Security.Cryptography.RSACng rsaCng:
                            // A null CNG key or unique name yields an empty path from
                            // GetPrivateKeyFullPath.
                            privateKeyFileName = GetPrivateKeyFullPath(rsaCng.Key?.UniqueName);
                            break;
                    }
                }
                LogMessage(TraceEventType.Information, "Server certificate file name: {0}", privateKeyFileName);
            }
            catch (Exception ex)
            {
                LogException(TraceEventType.Error, ex, "Error finding private key file");
                throw;
            }
            finally
            {
                // Closing in finally runs even when the lookup throws; that exception has already
                // been logged once above.
                store.Close();
            }

            // Tracks whether the take-ownership privilege was enabled, so the finally block turns
            // it off only in that case.
            var restoreTakenOwnership = false;
            try
            {
                var privateKeyFileInfo = new FileInfo(privateKeyFileName);
                // Catches a path from the fallback folder, which GetPrivateKeyFullPath returns
                // without checking that it exists. An empty path cannot pass this point either.
                if (!privateKeyFileInfo.Exists)
                {
                    var sError = string.Format(CultureInfo.InvariantCulture, "Cannot find server private key file: {0}", privateKeyFileName);
                    LogMessage(TraceEventType.Error, sError);
                    throw new Exception(sError);
                }

                // The loop runs at most twice. The first refusal takes ownership and retries; a
                // second refusal is logged and rethrown.
                var retryAccessRights = false;
                do
                {
                    // The ACL is re-read on each pass, so the retry starts from the descriptor
                    // that now carries the new owner.
                    var fileAccessRights = privateKeyFileInfo.GetAccessControl();
                    fileAccessRights.AddAccessRule(new FileSystemAccessRule(securityIdentifier,
                        FileSystemRights.ReadAndExecute,
                        AccessControlType.Allow));
                    try
                    {
                        privateKeyFileInfo.SetAccessControl(fileAccessRights);
                        retryAccessRights = false;
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        if (!retryAccessRights)
                        {
                            NativeMethods.AdjustTakeOwnershipPrivilege(true);
                            restoreTakenOwnership = true;

                            // The current process identity's owner SID becomes the file owner,
                            // which lets this process rewrite the file's DACL on the next pass.
                            using var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                            var accessRights = privateKeyFileInfo.GetAccessControl(AccessControlSections.Owner);
                            accessRights.SetOwner(currentWindowsIdentity.Owner);
                            privateKeyFileInfo.SetAccessControl(accessRights);

                            retryAccessRights = true; // und nochmal
                        }
                        else
                        {
                            LogException(TraceEventType.Error, e, "Error setting private key access rights.");
                            throw;
                        }
                    }
                } while (retryAccessRights);
                LogMessage(TraceEventType.Verbose, " Certificate file access permissions set");
            }
            catch (Exception exception)
            {
                // An error raised in the retry loop is logged there and again here before being
                // rethrown.
                LogException(TraceEventType.Error, exception, "Error setting private key access rights.");
                throw;
            }
            finally
            {
                // The privilege is disabled again even when the grant fails. The file's new owner
                // is not changed back.
                if (restoreTakenOwnership)
                {
                    NativeMethods.AdjustTakeOwnershipPrivilege(false);
                }
            }
        }

        /// <summary>
        /// Maps a key container name to a file path. The MachineKeys path under
        /// CommonApplicationData is returned if the file exists there. Otherwise the Crypto\Keys
        /// path is returned unchecked, leaving the existence test to the caller. A null or empty
        /// name returns an empty string.
        /// </summary>
        private string GetPrivateKeyFullPath(string privateKeyFileName)
        {
            if (string.IsNullOrEmpty(privateKeyFileName))
            {
                return string.Empty;
            }

            var privateKeySearchPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Microsoft\Crypto\RSA\MachineKeys\",
                privateKeyFileName);
            if (File.Exists(privateKeySearchPath))
            {
                return privateKeySearchPath;
            }

            // MS Crypto API v1
            privateKeySearchPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Microsoft\Crypto\Keys\",
                privateKeyFileName);
            return privateKeySearchPath;
        }

        #endregion
        #endregion
    }
}
