/*
 * Builds and runs a set of WCF service hosts from a list of per-service binding settings.
 * WCFHosting holds the shared ports and base name, along with static validators, authentication
 * managers, a service certificate and throttling limits. Each nested ServiceBindConfig reads these
 * values when CreateService builds its host, so the statics must be set before Start. Start builds
 * every host once and opens them in list order. If anything fails while bTryMEXBinding is set, it
 * stops all hosts, rebuilds them without HTTP metadata and opens them again. After a fault, each
 * config rebuilds and reopens its own host, but only while that host is meant to be open and was
 * built without HTTP availability.
 */
using IpPbxCDSSharedServiceLib.Security;
using IpPbxCDSSharedServiceLib.Services.WCFUtils;
using SWConfigDataSharedLib;
using SWConfigDataSharedLib.Exceptions;
using SWConfigDataSharedLib.Tracing;
using System;
using System.Collections.Generic;
using System.IdentityModel.Policy;
using System.IdentityModel.Selectors;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.Text;


namespace IpPbxCDSSharedServiceLib.Services
{
    /// <summary>
    /// Owns the list of ServiceBindConfig entries and the ports and base name they put into their
    /// addresses. Its static members act as process-wide settings shared by every instance and
    /// every config.
    /// </summary>
    public class WCFHosting
    {
        /// <summary>
        /// Certificate that TCP hosts present in the username, token and NoneEncrypted modes. When
        /// it is null, each such host loads the certificate with subject name CN=IpPbx from the
        /// local machine's personal store instead.
        /// </summary>
        public static X509Certificate2 ServiceCertificate { get; set; }
        /// <summary>
        /// The setters below are write-only: each only stores the object in the matching ms_ field,
        /// which CreateService reads while building a host. Set them before Start, because a host
        /// that is already built keeps the object it was given.
        /// </summary>
        public static UserNamePasswordValidator UserNameValidator {
            set { ms_UserNameValidator = value; }
        }
        /// <summary>
        /// Used only by TCP endpoints in JasonWebTokenLegacy mode, as their custom user
        /// name/password validator. While it is null, those endpoints are left out of the host.
        /// </summary>
        public static UserNamePasswordValidator JasonWebTokenValidator {
            set {
                ms_JasonWebTokenValidator = value;
            }
        }
        /// <summary>
        /// Authentication manager for REST hosts in JasonWebToken mode. While it is null, no branch
        /// of CreateRestFullService matches such a config, so it gets no REST endpoint at all.
        /// </summary>
        public static ServiceAuthenticationManager ServiceAuthenticationManager {
            set {
                ms_ServiceAuthenticationManager = value;
            }
        }

        /// <summary>
        /// Assigned to REST hosts in BasicDeviceMacAddressPin mode; the next manager serves
        /// DigestDeviceInternalNumberWithPin. A null value is handed to the host as is, with no
        /// check.
        /// </summary>
        public static ServiceAuthenticationManager DcfAddressWithPinAuthenticationManager {
            set {
                ms_DcfMacAddressWithDevicePinAuthenticationManager = value;
            }
        }
        public static ServiceAuthenticationManager DcfInternalWithUserPinAuthenticationManager {
            set {
                ms_DcfInternalWithUserPinAuthenticationManager = value;
            }
        }
        /// <summary>
        /// Serves JasonWebToken mode on TCP endpoints as well as named pipe ones. While it is null,
        /// both endpoint kinds are skipped for that mode.
        /// </summary>
        public static ServiceAuthenticationManager NamedPipesAuthenticationManager {
            set {
                ms_NamedPipesAuthenticationManager = value;
            }
        }
        /// <summary>
        /// Authentication manager for REST hosts in DcfDeviceCertificate mode. It is attached to
        /// the host only after the endpoint has been added.
        /// </summary>
        public static ServiceAuthenticationManager DcfCertificateAuthenticationManager {
            set {
                ms_DcfCertificateAuthenticationManager = value;
            }
        }

        /// <summary>
        /// Custom client certificate validator placed on REST hosts in DcfDeviceCertificate,
        /// JasonWebToken and None modes.
        /// </summary>
        public static X509CertificateValidator DcfDeviceCertificateValidator {
            set {
                ms_DcfDeviceCertificateValidator = value;
            }
        }

        /// <summary>
        /// Backing fields for the write-only properties above. All start null, and for pipe and TCP
        /// endpoints a null in the field their mode needs means that endpoint is not configured.
        /// </summary>
        internal static UserNamePasswordValidator ms_UserNameValidator = null;
        internal static UserNamePasswordValidator ms_JasonWebTokenValidator = null;
        internal static ServiceAuthenticationManager ms_ServiceAuthenticationManager = null;
        internal static ServiceAuthenticationManager ms_DcfMacAddressWithDevicePinAuthenticationManager = null;
        internal static ServiceAuthenticationManager ms_DcfInternalWithUserPinAuthenticationManager = null;
        internal static ServiceAuthenticationManager ms_NamedPipesAuthenticationManager = null;
        internal static ServiceAuthenticationManager ms_DcfCertificateAuthenticationManager = null;
        internal static X509CertificateValidator ms_DcfDeviceCertificateValidator = null;

        /// <summary>
        /// Chooses how CreateService secures a config's endpoints. WindowsKerberos always produces
        /// the Kerberos SOAP host. REST has branches for the two device-PIN modes,
        /// DcfDeviceCertificate, JasonWebToken, None and Windows. The pipe/TCP path handles None,
        /// NoneEncrypted, Windows, both UserNamePassword values and both JasonWebToken values.
        /// </summary>
        public enum AuthentificationType
        {
            None = 0,
            Windows = 1,
            IpPbxUserNamePassword = 2,
            WindowsUserNamePassword = 3,
            NoneEncrypted = 4,
            JasonWebTokenLegacy = 5,
            BasicDeviceMacAddressPin = 6,
            DigestDeviceInternalNumberWithPin = 7,
            WindowsKerberos = 8,
            JasonWebToken = 9,
            DcfDeviceCertificate = 10,
        }

        /// <summary>
        /// Configs in the order passed to the constructor; init, Start and Stop all walk them in
        /// this order.
        /// </summary>
        private List<ServiceBindConfig> m_lServiceHostList;
        /// <summary>
        /// Set once init has built every host, so later Start calls reuse those hosts rather than
        /// building new ones.
        /// </summary>
        private bool m_bInitDone;
        /// <summary>
        /// The ports and base name are read by each ServiceBindConfig through its parent when it
        /// builds TCP, HTTP metadata and HTTPS addresses. REST, WebSocket and Kerberos hosts use
        /// the config's own port instead.
        /// </summary>
        private Int32 m_iTcpPort;
        private Int32 m_iHttpPort;
        private Int32 m_iHttpsPort;
        String m_BaseName;
        private static STraceInfo ClassTrace = new STraceInfo(TraceModules.IpPbxBase, typeof(WCFHosting));
        /// <summary>
        /// Read by the ServiceBindConfig.receiveTimeout initializer when a config is constructed,
        /// so changing it later does not affect existing configs. The other values here are 25 s,
        /// 11 min 10 s, 11 min 30 s, 11 min 50 s and 2 min.
        /// </summary>
        public static TimeSpan tTcpReceiveTimeout = TimeSpan.FromSeconds(8);
        public static TimeSpan tTcpFileReceiveTimeout = TimeSpan.FromSeconds(25);
        public static TimeSpan tNamedPipesReceiveTimeout = TimeSpan.FromMinutes(11).Add(TimeSpan.FromSeconds(10));
        public static TimeSpan tTcpCallbackReceiveTimeout = TimeSpan.FromMinutes(11).Add(TimeSpan.FromSeconds(30));
        public static TimeSpan tNamedPipesCallbackReceiveTimeout = TimeSpan.FromMinutes(11).Add(TimeSpan.FromSeconds(50));
        public static TimeSpan tTcpAdminReceiveTimeout = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Throttling limits for pipe and TCP hosts. On an 8-processor machine the defaults give
        /// 128 concurrent calls, 800 sessions and 96 TCP connections per binding, and instances
        /// default to 200. Types whose name contains Callback override the instance and session
        /// limits.
        /// </summary>
        public static int MaxConcurrentCalls { private get; set; } = Environment.ProcessorCount * 16;
        public static int MaxConcurrentInstances { get; set; } = 200;
        public static int MaxConcurrentSessions { private get; set; } = Environment.ProcessorCount * 100;
        // https://docs.microsoft.com/en-us/dotnet/framework/wcf/feature-details/wcf-throttling
        public static int TcpBindingMaxConnections { private get; set; } = Environment.ProcessorCount * 12;
        /// <summary>
        /// Fixed cap on connections per named pipe binding, independent of processor count.
        /// </summary>
        public static int NamedPipeBindingMaxConnections { private get; set; } = 190;


        /// <summary>
        /// Fixes the HTTPS port at 9060 for callers that do not pass one.
        /// </summary>
        public WCFHosting(ServiceBindConfig[] aServiceConfigurations, String BaseName, int iTcpPort, int iHttpPort) : this(aServiceConfigurations, BaseName, iTcpPort, iHttpPort, 9060) { }

        /// <summary>
        /// Copies the array into a list and gives each config a reference back to this object.
        /// Pipe, TCP, HTTPS and metadata addresses read the parent's ports and base name through
        /// that reference inside CreateService, so it must be set before init runs.
        /// </summary>
        public WCFHosting(ServiceBindConfig[] aServiceConfigurations, String BaseName, int iTcpPort, int iHttpPort, int iHttpsPort)
        {
            m_lServiceHostList = new List<ServiceBindConfig>(aServiceConfigurations);
            m_iHttpPort = iHttpPort;
            m_iTcpPort = iTcpPort;
            m_iHttpsPort = iHttpsPort;
            m_BaseName = BaseName;

            foreach (var item in m_lServiceHostList)
            {
                item.SetParent(this);
            }
        }

        /// <summary>
        /// Builds a host in every config. bHttpAvailable decides whether pipe/TCP hosts get an HTTP
        /// base address and a metadata endpoint. An exception in one config leaves later configs
        /// unbuilt and propagates to Start.
        /// </summary>
        void init(bool bHttpAvailable)
        {
            foreach (var item in m_lServiceHostList)
            {
                item.CreateService(bHttpAvailable);
            }

            // Set only after every host was built, so an exception above leaves it false.
            m_bInitDone = true;
        }

        /// <summary>
        /// Without a ServiceBase, nothing asks the service control manager for extra startup time.
        /// </summary>
        public void Start(bool bTryMEXBinding)
        {
            Start(null, bTryMEXBinding);
        }


        /// <summary>
        /// Builds the hosts on the first call, then opens them one after another. When service is
        /// given and opening has taken more than 5 s, it asks the service control manager once for
        /// the estimated time left. With bTryMEXBinding true, any exception leads to one retry
        /// without HTTP metadata; with it false, the exception reaches the caller.
        /// </summary>
        public void Start(System.ServiceProcess.ServiceBase service, bool bTryMEXBinding)
        {
            int iServiceCount = 0;
            bool bShowRequestMoreTime = false;
            // Logged at trace level with the requested mex option.
            ClassTrace.Trace("Start", "(mex:{0})", bTryMEXBinding);

            try
            {
                if (!m_bInitDone)
                {
                    // The mex flag also serves as the HTTP availability flag, so the first build
                    // adds HTTP base addresses and metadata endpoints wherever configs allow them.
                    init(bTryMEXBinding);
                }

                // Start of the timing used to detect a slow startup.
                DateTime dtStart = DateTime.Now;

                    // try open all services
                    foreach (var item in m_lServiceHostList)
                    {
                        // Exceptions from Open other than PlatformNotSupportedException reach the
                        // catch below and end the loop, leaving the remaining configs unopened at
                        // that point.
                        item.Start();
                        // Counting and the time request happen only when a Windows service was
                        // passed in.
                        if (service != null)
                        {
                            iServiceCount++;
                            // bShowRequestMoreTime limits the time request to one per Start call.
                            if (!bShowRequestMoreTime)
                            {
                                if ((DateTime.Now - dtStart).TotalMilliseconds > 5000.0)
                                {
                                    bShowRequestMoreTime = true;
                                    // estimate how long this process will take
                                    var time = DateTime.Now - dtStart;
                                    // Multiplies the average time per opened service by the number
                                    // of services still to open. Example: if 3 of 10 are open
                                    // after 6000 ms, that is 2000 ms each, so the request is 7 ×
                                    // 2000 = 14000 ms.
                                    var tAvgTimePerService = TimeSpan.FromMilliseconds(time.TotalMilliseconds / iServiceCount);
                                    TimeSpan estimatedTimeAccumulated = TimeSpan.FromMilliseconds(
                                        tAvgTimePerService.TotalMilliseconds *
                                            (m_lServiceHostList.Count - iServiceCount));

                                    // The cast to int drops fractional milliseconds.
                                    service.RequestAdditionalTime((int)estimatedTimeAccumulated.TotalMilliseconds);
                                    // Warns with the per-service average and the requested extra
                                    // time.
                                    ClassTrace.TraceWarning("Start",
                                        "Web services are starting slowly {0} ms per web service. Request additional {1} ms for service start.",
                                        tAvgTimePerService.TotalMilliseconds,
                                        estimatedTimeAccumulated.TotalMilliseconds);
                                }
                            }
                        }
                    }
            }
            catch (Exception e)
            {
                // Without the mex option there is no fallback, and the original exception is
                // rethrown unchanged.
                if (bTryMEXBinding == false)
                {
                    throw;
                }

                ClassTrace.Trace("WCFHosting", "MEX Binding not available.");
                // Full exception details are logged only at verbose level; otherwise only the
                // short message above is logged.
                if (ClassTrace.TraceSwitch.TraceVerbose==true)
                {
                    ClassTrace.TraceException(e, true);
                }

                // Stop(true) closes or aborts every host and rebuilds it with the config's current
                // m_bMexAvailable. init(false) then replaces each host again without HTTP base
                // addresses or metadata endpoints, and sets that flag to false for pipe/TCP
                // configs.
                foreach (var item in m_lServiceHostList)
                {
                    item.Stop(true);
                }

                // m_bInitDone stays true through this rebuild.
                init(false);

                // This second round has no try block, so a failure here propagates to the caller.
                foreach (var item in m_lServiceHostList)
                {
                    item.Start();
                }
            }
        }

        /// <summary>
        /// Closes each host in list order without rebuilding. A failure is logged and that host
        /// aborted, so one bad host does not keep the others from closing.
        /// </summary>
        public void Stop()
        {
            ClassTrace.TraceInfo("Stop", "()");
            foreach (var item in m_lServiceHostList)
            {
                // Each config's ToString gives the address or metadata text recorded for it, or
                // its type name.
                ClassTrace.TraceVerbose("Stop", "Stopping {0}", item.ToString());
                item.Stop(false);
            }
        }


        /// <summary>
        /// Describes one service: its implementation and contract types, transports, authentication
        /// mode and port. CreateService turns it into a ServiceHost stored in m_ServiceHost. Start,
        /// Stop, IsOpened and the fault handler all act on that host, so CreateService (called
        /// through init) must run first.
        /// </summary>
        public class ServiceBindConfig
        {
            /// <summary>
            /// The service type name, or the serviceName given to the DCF constructor. It is the
            /// REST endpoint address and appears in traces.
            /// </summary>
            internal String ServiceName
            {
                get { return m_ServiceName; }
            }

            /// <summary>
            /// Host part of every address except named pipes, which always use localhost. Defaults
            /// to this machine's name and can be changed through MachineName before the host is
            /// built.
            /// </summary>
            private String m_MachineName = Environment.MachineName;

            readonly private String m_ServiceName;
            private WCFHosting m_glHosting;
            readonly private Type m_ServiceType;
            readonly private Type m_InterfaceType;
            readonly private Boolean m_bNamedPipes;
            readonly private Boolean m_bTcp;
            readonly private Boolean m_bHttp;
            private AuthentificationType m_AuthenticationType;
            private ServiceHost m_ServiceHost;
            /// <summary>
            /// True between Start and Stop. The fault handler restarts a host only while this is
            /// set, so a fault during shutdown is not answered with a restart.
            /// </summary>
            private Boolean m_bShouldInOpenedState;
            /// <summary>
            /// Records the HTTP availability flag of the last pipe/TCP build; Stop(true) and the
            /// fault handler rebuild with it. The other host shapes never set it, so it stays false
            /// for them, and only hosts with false are restarted after a fault.
            /// </summary>
            private Boolean m_bMexAvailable;
            /// <summary>
            /// When set, it turns off HTTP metadata and HTTPS GET metadata. It also switches the
            /// Windows REST branch to Windows client credentials.
            /// </summary>
            private Boolean m_bDisableMex;
            /// <summary>
            /// Only the DCF constructor sets m_bRestFull, and only the ssl/port constructor sets
            /// m_bWebSocket. CreateService tests them in that order, after the Kerberos check.
            /// </summary>
            readonly bool m_bRestFull;
            readonly bool m_bWebSocket;
            readonly bool m_bSsl;
            /// <summary>
            /// The config's own port, used for REST, WebSocket and Kerberos addresses. The pipe/TCP
            /// constructor leaves it at 0.
            /// </summary>
            readonly int m_iPort;
            /// <summary>
            /// Stays TransferMode.Buffered, the enum's zero value, unless the DCF constructor asks
            /// for a streamed response. Only the JasonWebToken REST binding uses it.
            /// </summary>
            readonly TransferMode _transferMode;
            /// <summary>
            /// Path after host and port in REST base addresses. Every constructor sets the same
            /// default, and changing it before the host is built changes the REST URL. The
            /// WebSocket host does not use it.
            /// </summary>
            public string RestApiBasePath { get; set; }
            public string MachineName {
                get {
                    return m_MachineName;
                }
                set {
                    m_MachineName = value;
                }
            }

            /// <summary>
            /// Only the pipe/TCP constructor replaces this value. Pipe, HTTPS and the authenticated
            /// TCP modes use it as their receive timeout.
            /// </summary>
            private TimeSpan receiveTimeout = WCFHosting.tTcpReceiveTimeout;
            /// <summary>
            /// Text returned by ToString. Each build step overwrites it, so for a pipe/TCP host
            /// with metadata the metadata text written last wins. REST and WebSocket builds never
            /// set it.
            /// </summary>
            private String description;
            /// <summary>
            /// Optional receive timeout for REST bindings; while it is null they keep the
            /// WebHttpBinding default.
            /// </summary>
            public TimeSpan? RestReceiveTimeout { get; set; }

            /// <summary>
            /// WebSocket config. With no transport flags and m_bRestFull false, CreateService
            /// builds the WebSocket callback host, unless the mode is later set to WindowsKerberos.
            /// </summary>
            public ServiceBindConfig(Type ServiceType, Type InterfaceType, bool ssl, int port)
            {
                m_ServiceName = ServiceType.Name;
                m_ServiceType = ServiceType;
                m_InterfaceType = InterfaceType;
                m_bNamedPipes = false;
                m_bTcp = false;
                m_bHttp = false;
                m_ServiceHost = null;
                m_bShouldInOpenedState = false;
                m_bMexAvailable = false;
                m_AuthenticationType = AuthentificationType.None;
                m_bDisableMex = false;
                m_bWebSocket = true;
                m_bSsl = ssl;
                m_iPort = port;
                // REST base path default; the WebSocket host built from this constructor uses its
                // own fixed path instead.
                RestApiBasePath = "ippbx/client/v1.0";
            }

            /// <summary>
            /// Pipe/TCP/HTTPS config. m_bWebSocket and m_bRestFull stay false, so CreateService
            /// reaches the transport flags. With bHttp true it builds an HTTPS BasicHttp host only
            /// and ignores the pipe and TCP flags.
            /// </summary>
            public ServiceBindConfig(Type ServiceType, Type InterfaceType, bool bNamedPipes, bool bTcp, bool bHttp, TimeSpan receiveTimeout)
            {
                m_ServiceName = ServiceType.Name;
                m_ServiceType = ServiceType;
                m_InterfaceType = InterfaceType;
                m_bNamedPipes = bNamedPipes;
                m_bTcp = bTcp;
                m_bHttp = bHttp;
                m_ServiceHost = null;
                m_bShouldInOpenedState = false;
                m_bMexAvailable = false;
                m_AuthenticationType = AuthentificationType.None;
                m_bDisableMex = false;
                this.receiveTimeout = receiveTimeout;
                RestApiBasePath = "ippbx/client/v1.0";
            }

            /// <summary>
            /// Services exported through DCF
            /// </summary>
            /// <param name="serviceName">overwrite the service name in the url. This is used to structure the URL hierarchically</param>
            public ServiceBindConfig(Type serviceType, Type interfaceType, AuthentificationType authMode, int port, bool streamedResponse, string serviceName = null, bool ssl = false)
            {
                // A null or empty serviceName falls back to the type name. A name such as a/b
                // becomes a relative endpoint address under the REST base path.
                if (string.IsNullOrEmpty(serviceName))
                {
                    m_ServiceName = serviceType.Name;
                }
                else
                {
                    m_ServiceName = serviceName;
                }
                m_ServiceType = serviceType;
                m_InterfaceType = interfaceType;
                m_bNamedPipes = false;
                m_bTcp = false;
                m_bHttp = false;
                m_ServiceHost = null;
                m_bShouldInOpenedState = false;
                m_bMexAvailable = false;
                m_AuthenticationType = authMode;
                m_bDisableMex = false;
                m_bRestFull = true;
                m_bSsl = ssl;
                m_iPort = port;
                RestApiBasePath = "ippbx/client/v1.0";
                // Without the flag, the transfer mode stays buffered.
                if (streamedResponse)
                {
                    _transferMode = TransferMode.StreamedResponse;
                }
            }

            /// <summary>
            /// Can change the mode after construction; the change takes effect at the next
            /// CreateService, including rebuilds from Stop(true) or a fault.
            /// </summary>
            public AuthentificationType AuthentificationType
            {
                get
                {
                    return m_AuthenticationType;
                }
                set
                {
                    m_AuthenticationType = value;
                }
            }

            public bool bDisableMex
            {
                get
                {
                    return m_bDisableMex;
                }
                set
                {
                    m_bDisableMex = value;
                }
            }

            internal ServiceHost CreateWebSocketService()
            {
                ClassTrace.TraceInfo("CreateWebSocketService", "{0}", m_ServiceName);
                string protocol = m_bSsl ? "https" : "http";
                string basePath = "ippbx/client/v1.0/";
                string url = string.Format("{2}://{0}:{1}/{3}", m_MachineName, m_iPort, protocol, basePath);
                m_ServiceHost = new ServiceHost(m_ServiceType, new Uri[] { new Uri(url) });
                // The plain binding is always built first and only replaced for SSL, so the
                // webSocket configuration entry is read in both cases.
                System.ServiceModel.Channels.CustomBinding cb = new System.ServiceModel.Channels.CustomBinding("webSocket");
                if (m_bSsl)
                {
                    cb = new System.ServiceModel.Channels.CustomBinding("webSocketSsl");
                }
                // Fixes the receive timeout at one hour, overriding whatever the configuration
                // entry sets.
                cb.ReceiveTimeout = TimeSpan.FromHours(1);
                var ep = m_ServiceHost.AddServiceEndpoint(m_InterfaceType, cb, "callbacks");
                ClassTrace.TraceInfo("init", "WebSocket: Uri: {0}", ep.ListenUri.AbsoluteUri);

                return m_ServiceHost;
            }

            internal ServiceHost CreateRestFullService(bool ssl, TransferMode transferMode)
            {
                ClassTrace.TraceInfo("CreateRestFullService", "{0} ssl: {1}", m_ServiceName, ssl);
                string url;
                WebHttpSecurityMode securityMode;
                // HTTPS uses transport security. Plain HTTP uses TransportCredentialOnly, which
                // sends credentials without encrypting the message.
                if (ssl)
                {
                    securityMode = WebHttpSecurityMode.Transport;
                    url = string.Format("https://{0}:{1}/{2}", m_MachineName, m_iPort, RestApiBasePath);
                }
                else
                {
                    securityMode = WebHttpSecurityMode.TransportCredentialOnly;
                    url = string.Format("http://{0}:{1}/{2}", m_MachineName, m_iPort, RestApiBasePath);
                    
                }
                // Stored in m_ServiceHost so Start, Stop and the fault handler act on it.
                var serviceHost = new WebServiceHost(m_ServiceType, new Uri[] { new Uri(url) });
                m_ServiceHost = serviceHost;


                // The two device-PIN modes send no HTTP client credentials. The credential check
                // happens in the ServiceAuthenticationManager chosen by mode: MAC address with
                // device PIN, or internal number with user PIN.
                if (m_AuthenticationType == AuthentificationType.DigestDeviceInternalNumberWithPin ||
                    m_AuthenticationType == AuthentificationType.BasicDeviceMacAddressPin)
                { 
                    WebHttpBinding binding = new WebHttpBinding(securityMode);
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                    if (RestReceiveTimeout.HasValue) {
                        binding.ReceiveTimeout = RestReceiveTimeout.Value;
                    }

                    serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                    serviceHost.AddServiceEndpoint(m_InterfaceType, binding, m_ServiceName);

                    // AuthenticationManager must be set after AddServiceEndpoint
                    // assigning it earlier may result in an exception when obtaining the client certificate
                    // https://msdn.microsoft.com/en-us/library/system.servicemodel.description.scopedserviceauthorizationmanager(v=vs.110).aspx
                    serviceHost.Authentication.ServiceAuthenticationManager = m_AuthenticationType == AuthentificationType.BasicDeviceMacAddressPin ? ms_DcfMacAddressWithDevicePinAuthenticationManager : ms_DcfInternalWithUserPinAuthenticationManager;
                    serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                    List<IAuthorizationPolicy> policies = new List<IAuthorizationPolicy>();
                    // With PrincipalPermissionMode.Custom, WCF takes the caller's principal from
                    // the external authorization policies, here SWAuthorizationPolicy alone.
                    policies.Add(new SWAuthorizationPolicy());
                    serviceHost.Authorization.ExternalAuthorizationPolicies = new System.Collections.ObjectModel.ReadOnlyCollection<IAuthorizationPolicy>(policies);
                    ClassTrace.TraceInfo("init", "DCF RestService: {0} Uri: {1}/{0}", m_ServiceName, url);
                }
                // This is a separate if, not an else-if. For the PIN modes above it fails and the
                // chain below matches nothing, so each mode still gets exactly one endpoint.
                if (m_AuthenticationType == AuthentificationType.DcfDeviceCertificate)
                {
                    // Client certificates exist only over TLS, so an http config in this mode
                    // throws while the host is being built.
                    if (!ssl)
                    {
                        throw new SSystemException("DcfDeviceCertificate auth mode requires TLS");
                    }
                    WebHttpBinding binding = new WebHttpBinding(securityMode);
                    if (RestReceiveTimeout.HasValue) {
                        binding.ReceiveTimeout = RestReceiveTimeout.Value;
                    }
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;

                    // Client certificates are checked only by ms_DcfDeviceCertificateValidator,
                    // and revocation is not checked.
                    serviceHost.Credentials.ClientCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                    serviceHost.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = ms_DcfDeviceCertificateValidator;
                    serviceHost.Credentials.ClientCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;

                    serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                    serviceHost.AddServiceEndpoint(m_InterfaceType, binding, m_ServiceName);

                    // AuthenticationManager must be set after AddServiceEndpoint
                    // assigning it earlier may result in an exception when obtaining the client certificate
                    // https://msdn.microsoft.com/en-us/library/system.servicemodel.description.scopedserviceauthorizationmanager(v=vs.110).aspx
                    serviceHost.Authentication.ServiceAuthenticationManager = ms_DcfCertificateAuthenticationManager;
                    serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                    List<IAuthorizationPolicy> policies = new List<IAuthorizationPolicy>();
                    policies.Add(new SWAuthorizationPolicy());
                    serviceHost.Authorization.ExternalAuthorizationPolicies = new System.Collections.ObjectModel.ReadOnlyCollection<IAuthorizationPolicy>(policies);
                    ClassTrace.TraceInfo("init", "DCF RestService: {0} Uri: {1}/{0}", m_ServiceName, url);
                }
                else if (m_AuthenticationType == AuthentificationType.JasonWebToken &&
                        ms_ServiceAuthenticationManager != null)
                {
                    // Token mode accepts messages and buffers up to 10 × 1024 × 1024 = 10485760
                    // bytes, using the streamed or buffered mode from the constructor.
                    WebHttpBinding binding = new WebHttpBinding(securityMode);
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                    binding.TransferMode = transferMode;
                    binding.MaxReceivedMessageSize = 10* 1024 * 1024;
                    binding.MaxBufferSize = 10* 1024 * 1024;
                    binding.MaxBufferPoolSize = 10 * 1024 * 1024;
                    if (RestReceiveTimeout.HasValue) {
                        binding.ReceiveTimeout = RestReceiveTimeout.Value;
                    }

                    serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                    serviceHost.AddServiceEndpoint(m_InterfaceType, binding, m_ServiceName);
                    // AuthenticationManager must be set after AddServiceEndpoint
                    // assigning it earlier may result in an exception when obtaining the client certificate
                    // https://msdn.microsoft.com/en-us/library/system.servicemodel.description.scopedserviceauthorizationmanager(v=vs.110).aspx
                    serviceHost.Authentication.ServiceAuthenticationManager = ms_ServiceAuthenticationManager;
                    serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                    serviceHost.Credentials.ClientCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                    serviceHost.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = ms_DcfDeviceCertificateValidator;
                    List<IAuthorizationPolicy> policies = new List<IAuthorizationPolicy>();
                    policies.Add(new SWAuthorizationPolicy());
                    serviceHost.Authorization.ExternalAuthorizationPolicies = new System.Collections.ObjectModel.ReadOnlyCollection<IAuthorizationPolicy>(policies);
                    ClassTrace.TraceInfo("init", "RestService: {0} Uri: {1}/{0}", m_ServiceName, url);
                }
                else if (m_AuthenticationType == AuthentificationType.None)
                {
                    // Anonymous mode: no client credentials, no authentication manager and no
                    // external policy.
                    WebHttpBinding binding = new WebHttpBinding(securityMode);
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                    serviceHost.AddServiceEndpoint(m_InterfaceType, binding, m_ServiceName);
                    ClassTrace.TraceInfo("init", "RestService: {0} Uri: {1}/{0}", m_ServiceName, url);

                    // so we do not break encrypted unsecured, add a validator anyway
                    serviceHost.Credentials.ClientCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                    // The custom certificate validator is set even though the binding asks for no
                    // client credential.
                    serviceHost.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = ms_DcfDeviceCertificateValidator;

                }
                else if (m_AuthenticationType == AuthentificationType.Windows)
                {
                    WebHttpBinding binding = new WebHttpBinding(securityMode);

                    // m_bDisableMex decides the credential type here: set means Windows client
                    // credentials, clear means none.
                    if (m_bDisableMex == true)
                    {
                        binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
                    }
                    else
                    {
                        binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                    }

                    serviceHost.AddServiceEndpoint(m_InterfaceType, binding, m_ServiceName);

                    // Writes authorization and message authentication failures to the Application
                    // event log. SuppressAuditFailure false makes a failure to write that audit
                    // entry fail the request as well.
                    ServiceSecurityAuditBehavior serviceSecurityAuditBehavior = new ServiceSecurityAuditBehavior();
                    serviceSecurityAuditBehavior.SuppressAuditFailure = false;
                    serviceSecurityAuditBehavior.ServiceAuthorizationAuditLevel = AuditLevel.Failure;
                    serviceSecurityAuditBehavior.AuditLogLocation = AuditLogLocation.Application;
                    serviceSecurityAuditBehavior.MessageAuthenticationAuditLevel = AuditLevel.Failure;
                    serviceHost.Description.Behaviors.Add(serviceSecurityAuditBehavior);
                    ClassTrace.TraceInfo("init", "RestService: {0} Uri: {1}/{0}", m_ServiceName, url);
                }

                // Covers every endpoint on the host, which here is at most the one added above.
                foreach (var ep in m_ServiceHost.Description.Endpoints)
                {
                    ep.EndpointBehaviors.Add(new STraceIdBehavior());
                    ep.EndpointBehaviors.Add(new WebHttpBehavior()
                    {
                        HelpEnabled = true,
                        AutomaticFormatSelectionEnabled = true,
                        FaultExceptionEnabled = false,
                        DefaultOutgoingResponseFormat = WebMessageFormat.Json
                    });
                }
                return m_ServiceHost;
            }

            private ServiceHost CreateSoapKerberosService(bool mex)
            {
                var uri = new Uri(string.Format("https://{0}:{1}/ippbx/{2}", m_MachineName, m_iPort, m_ServiceName));
                m_ServiceHost = new ServiceHost(m_ServiceType, new Uri[] { uri });


                WSHttpBinding binding = new WSHttpBinding();
                binding.Security.Mode = SecurityMode.TransportWithMessageCredential;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
                binding.Security.Message.EstablishSecurityContext = false;
                binding.Security.Message.NegotiateServiceCredential = false;
                // The empty relative address puts the endpoint directly at the base URI.
                m_ServiceHost.AddServiceEndpoint(m_InterfaceType, binding, "");

                var smb = new ServiceMetadataBehavior();
                smb.HttpsGetEnabled = mex;
                m_ServiceHost.Description.Behaviors.Add(smb);
                // ToString for this config returns the full service URI.
                this.description = uri.AbsoluteUri;
                return m_ServiceHost;
            }

            /// <summary>
            /// Chooses the host shape in this order: WindowsKerberos, then REST, then WebSocket,
            /// then the HTTPS flag, and last the pipe/TCP host. Only the pipe/TCP shape subscribes
            /// the Opened trace and records bHttpAvailable in m_bMexAvailable.
            /// </summary>
            internal ServiceHost CreateService(bool bHttpAvailable)
            {
                if (m_AuthenticationType == AuthentificationType.WindowsKerberos)
                {
                    return CreateSoapKerberosService(!m_bDisableMex);
                }
                if (m_bRestFull == true)
                {
                    return CreateRestFullService(m_bSsl, _transferMode);
                }
                if (m_bWebSocket == true)
                {
                    return CreateWebSocketService();
                }

                ClassTrace.TraceInfo("CreateService", "{0}", m_ServiceType.Name);
                if (this.m_bHttp == true)
                {
                    string strHttpsUri = string.Format("https://{0}:{1}/{2}/{3}", m_MachineName, m_glHosting.m_iHttpsPort, m_glHosting.m_BaseName, m_ServiceType.Name);
                    m_ServiceHost = new ServiceHost(m_ServiceType, new Uri[] { new Uri(strHttpsUri) });

                    ClassTrace.TraceVerbose("CreateService", "Https");
                    BasicHttpBinding httpsBinding = new BasicHttpBinding();

                    // Size limits are raised to Int32.MaxValue so large messages, strings and
                    // arrays are accepted.
                    httpsBinding.MaxReceivedMessageSize = System.Int32.MaxValue;
                    httpsBinding.ReaderQuotas.MaxStringContentLength = System.Int32.MaxValue;
                    httpsBinding.ReaderQuotas.MaxArrayLength = System.Int32.MaxValue;
                    httpsBinding.ReaderQuotas.MaxBytesPerRead = System.Int32.MaxValue;
                    httpsBinding.ReceiveTimeout = receiveTimeout;

                    httpsBinding.TextEncoding = Encoding.UTF8;
                    // Transport security means this binding only accepts HTTPS.
                    httpsBinding.Security.Mode = BasicHttpSecurityMode.Transport;

                    m_ServiceHost.AddServiceEndpoint(m_InterfaceType, httpsBinding, "");
                    if (!m_bDisableMex)
                    {
                        // Reuses a metadata behavior already on the host; a new host has none, so
                        // one is created and added.
                        ServiceMetadataBehavior httpsbehavior = m_ServiceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                        if (httpsbehavior == null)
                        {
                            httpsbehavior = new ServiceMetadataBehavior();
                        }
                        httpsbehavior.HttpsGetEnabled = true;
                        // https://msdn.microsoft.com/en-us/library/ms734672(v=vs.110).aspx
                        httpsbehavior.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
                        m_ServiceHost.Description.Behaviors.Add(httpsbehavior);
                    }
                    this.description = strHttpsUri;
                    ClassTrace.TraceInfo("init", "Https ServiceEndpoint added for {0}: {1}, ReceiveTimeout={2}", m_ServiceType.Name,
                        strHttpsUri, httpsBinding.ReceiveTimeout);

                    return m_ServiceHost;
                }
                else
                {
                    // An HTTP base address is added only when HTTP is available and metadata is
                    // wanted; the relative mex endpoint and HttpGetEnabled below depend on it.
                    // Without it the host has no base address, so every endpoint uses an absolute
                    // URI.
                    if (bHttpAvailable == true && !m_bDisableMex)
                    {
                        string strHttpUri = string.Format("http://{0}:{1}/{2}/{3}", m_MachineName, m_glHosting.m_iHttpPort, m_glHosting.m_BaseName, m_ServiceType.Name);
                        ClassTrace.TraceVerbose("CreateService", "MEX: {0}", strHttpUri);
                        m_ServiceHost = new ServiceHost(m_ServiceType, new Uri[] { new Uri(strHttpUri) });
                    }
                    else
                    {
                        m_ServiceHost = new ServiceHost(m_ServiceType, new Uri[] { });
                    }

                    if (m_bNamedPipes == true)
                    {
                        // A missing validator or manager leaves the pipe endpoint out instead of
                        // failing, so the host may still open with only its TCP or metadata
                        // endpoints.
                        if (m_AuthenticationType == AuthentificationType.IpPbxUserNamePassword && ms_UserNameValidator == null)
                        {
                            // cannot start service if no validator is given
                            // skip the configuration of this web service
                        }
                        else if (m_AuthenticationType == AuthentificationType.JasonWebToken && ms_NamedPipesAuthenticationManager == null)
                        {
                            // cannot start service if no validator is given
                            // skip the configuration of this web service
                        }
                        else
                        {
                            NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding();

                            pipeBinding.MaxReceivedMessageSize = System.Int32.MaxValue;
                            pipeBinding.ReaderQuotas.MaxStringContentLength = System.Int32.MaxValue;
                            pipeBinding.ReaderQuotas.MaxArrayLength = System.Int32.MaxValue;
                            pipeBinding.ReaderQuotas.MaxBytesPerRead = System.Int32.MaxValue;
                            pipeBinding.ReceiveTimeout = receiveTimeout;
                            // Limits connections per pipe binding to the static
                            // NamedPipeBindingMaxConnections.
                            pipeBinding.MaxConnections = NamedPipeBindingMaxConnections;

                            string strPipeUri = string.Format("net.pipe://localhost/{0}/{1}", m_glHosting.m_BaseName, m_ServiceType.Name);
                            if (m_AuthenticationType == AuthentificationType.JasonWebToken)
                            {
                                strPipeUri += ".jwt";
                            }

                            this.description = strPipeUri;
                            ServiceEndpoint newEndpoint = m_ServiceHost.AddServiceEndpoint(m_InterfaceType, pipeBinding, strPipeUri);
                            // Every pipe and TCP endpoint gets SCustomBehavior.
                            newEndpoint.Behaviors.Add(new SCustomBehavior());
                            // throttling
                            ServiceThrottlingBehavior stb = m_ServiceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();
                            if (stb == null)
                            {
                                stb = new ServiceThrottlingBehavior();
                                m_ServiceHost.Description.Behaviors.Add(stb);
                            }
                            // Types whose name contains Callback get 2000 instances and sessions
                            // here. If TCP is also enabled, the TCP block raises both to 4000.
                            if (!m_ServiceType.Name.Contains("Callback"))
                            {
                                stb.MaxConcurrentCalls = MaxConcurrentCalls;
                                stb.MaxConcurrentInstances = MaxConcurrentInstances;
                                stb.MaxConcurrentSessions = MaxConcurrentSessions;
                            }
                            else
                            {
                                stb.MaxConcurrentCalls = MaxConcurrentCalls;
                                stb.MaxConcurrentInstances = 2000;
                                stb.MaxConcurrentSessions = 2000;
                            }

                            // Token mode authenticates through ms_NamedPipesAuthenticationManager
                            // and takes its principal from SWAuthorizationPolicy. Other modes set
                            // no principal.
                            if (m_AuthenticationType == AuthentificationType.JasonWebToken)
                            {
                                m_ServiceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                                m_ServiceHost.Authentication.ServiceAuthenticationManager = ms_NamedPipesAuthenticationManager;

                                List<IAuthorizationPolicy> policies = new List<IAuthorizationPolicy>();
                                policies.Add(new SWAuthorizationPolicy());
                                m_ServiceHost.Authorization.ExternalAuthorizationPolicies = new System.Collections.ObjectModel.ReadOnlyCollection<IAuthorizationPolicy>(policies);
                            }
                            else
                            {
                                m_ServiceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.None;
                            }
                            ClassTrace.TraceInfo("init", "Named Pipe ServiceEndpoint added for {0}: {1}, ReceiveTimeout={2}", m_ServiceType.Name, strPipeUri, pipeBinding.ReceiveTimeout);
                        }
                    }

                    if (m_bTcp == true)
                    {
                        // As with pipes, a missing validator means the TCP endpoint is left out.
                        // JasonWebTokenLegacy checks ms_JasonWebTokenValidator, JasonWebToken the
                        // ms_NamedPipesAuthenticationManager it later uses.
                        if (m_AuthenticationType == AuthentificationType.IpPbxUserNamePassword && ms_UserNameValidator == null)
                        {
                            // cannot start service if no validator is given
                            // skip the configuration of this web service
                        }
                        else if (m_AuthenticationType == AuthentificationType.JasonWebTokenLegacy && ms_JasonWebTokenValidator == null)
                        {
                            // cannot start service if no validator is given
                            // skip the configuration of this web service
                        }
                        else if (m_AuthenticationType == AuthentificationType.JasonWebToken && ms_NamedPipesAuthenticationManager == null)
                        {
                            // cannot start service if no validator is given
                            // skip the configuration of this web service
                        }
                        else
                        {



                            NetTcpBinding tcpBinding = new NetTcpBinding(SecurityMode.None);

                            tcpBinding.MaxReceivedMessageSize = System.Int32.MaxValue;
                            tcpBinding.ReaderQuotas.MaxStringContentLength = System.Int32.MaxValue;
                            tcpBinding.ReaderQuotas.MaxArrayLength = System.Int32.MaxValue;
                            tcpBinding.ReaderQuotas.MaxBytesPerRead = System.Int32.MaxValue;
                            // limit concurrent connections for TCP to prevent thread exhaustion
                            // https://docs.microsoft.com/en-us/dotnet/framework/wcf/feature-details/wcf-throttling
                            tcpBinding.MaxConnections = TcpBindingMaxConnections;

                            // Uses the parent's TCP port and base name.
                            string strTcpUri = string.Format("net.tcp://{0}:{1}/{2}/{3}", m_MachineName, m_glHosting.m_iTcpPort, m_glHosting.m_BaseName, m_ServiceType.Name);
                            if (m_AuthenticationType == AuthentificationType.NoneEncrypted)
                            {
                                //// using certificate
                                tcpBinding.Security.Mode = SecurityMode.Transport;
                                // NoneEncrypted encrypts and signs at the transport level with the
                                // service certificate set below, asks for no client credential,
                                // and uses the suffix .none.
                                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                                tcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
                                strTcpUri += ".none";
                            }
                            else if (m_AuthenticationType == AuthentificationType.None)
                            {
                                // no security -> fall back to old trace way
                                tcpBinding.Security.Mode = SecurityMode.None;
                                // None keeps the address without a suffix and the binding's
                                // default receive timeout.
                                tcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                                tcpBinding.Security.Message.ClientCredentialType = System.ServiceModel.MessageCredentialType.None;
                            }
                            else if (m_AuthenticationType == AuthentificationType.Windows)
                            {
                                // Windows authentication
                                tcpBinding.Security.Mode = SecurityMode.Message;
                                tcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                                tcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
                                strTcpUri += ".wnd";
                                // Only the authenticated modes take receiveTimeout; None and
                                // NoneEncrypted keep the binding default.
                                tcpBinding.ReceiveTimeout = receiveTimeout;
                            }
                            else if (m_AuthenticationType == AuthentificationType.IpPbxUserNamePassword ||
                                        m_AuthenticationType == AuthentificationType.WindowsUserNamePassword)
                            {
                                // IPBX Username-Password authentication
                                tcpBinding.Security.Mode = SecurityMode.Message;
                                tcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                                // important: set to UserName to enable username/password authentication!
                                tcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
                                // The two username modes share this binding and differ only in
                                // suffix: .upwd for IpPbx and .wupwd for Windows.
                                // WindowsUserNamePassword gets no custom validator below.
                                if (m_AuthenticationType == AuthentificationType.IpPbxUserNamePassword)
                                {
                                    strTcpUri += ".upwd";
                                }
                                else
                                {
                                    strTcpUri += ".wupwd";
                                }

                                tcpBinding.ReceiveTimeout = receiveTimeout;
                            }
                            else if (m_AuthenticationType == AuthentificationType.JasonWebTokenLegacy)
                            {
                                // Jason web token
                                tcpBinding.Security.Mode = SecurityMode.Message;
                                tcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                                // important: set to UserName to enable username/password authentication!
                                tcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
                                // The legacy token arrives as the user name/password credential,
                                // is checked by ms_JasonWebTokenValidator, and uses the suffix
                                // .jwt.
                                strTcpUri += ".jwt";

                                tcpBinding.ReceiveTimeout = receiveTimeout;
                            }
                            else if (m_AuthenticationType == AuthentificationType.JasonWebToken)
                            {
                                // The newer token mode uses encrypted transport with no client
                                // credential and the suffix .jwt2. The token itself is checked by
                                // ms_NamedPipesAuthenticationManager.
                                tcpBinding.Security.Mode = SecurityMode.Transport;

                                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                                tcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;

                                strTcpUri += ".jwt2";
                                tcpBinding.ReceiveTimeout = receiveTimeout;
                            }

                            // Overwrites any pipe address recorded above.
                            this.description = strTcpUri;
                            ServiceEndpoint newEndpoint = m_ServiceHost.AddServiceEndpoint(m_InterfaceType, tcpBinding, strTcpUri);
                            newEndpoint.Behaviors.Add(new SCustomBehavior());
                            // throttling
                            ServiceThrottlingBehavior stb = m_ServiceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();
                            if (stb == null)
                            {
                                stb = new ServiceThrottlingBehavior();
                                m_ServiceHost.Description.Behaviors.Add(stb);
                            }
                            // Types whose name contains Callback get 4000 instances and sessions
                            // on TCP; all other types get the static limits.
                            if (!m_ServiceType.Name.Contains("Callback"))
                            {
                                stb.MaxConcurrentCalls = MaxConcurrentCalls;
                                stb.MaxConcurrentInstances = MaxConcurrentInstances;
                                stb.MaxConcurrentSessions = MaxConcurrentSessions;
                            }
                            else
                            {
                                stb.MaxConcurrentCalls = MaxConcurrentCalls;
                                stb.MaxConcurrentInstances = 4000;
                                stb.MaxConcurrentSessions = 4000;
                            }

                            // These modes need a service certificate: ServiceCertificate when it
                            // is set, otherwise the certificate in the LocalMachine My store with
                            // subject CN=IpPbx. Custom validators are attached only for
                            // IpPbxUserNamePassword and JasonWebTokenLegacy.
                            if ((m_bHttp == true) ||
                                (m_AuthenticationType == AuthentificationType.IpPbxUserNamePassword) ||
                                (m_AuthenticationType == AuthentificationType.WindowsUserNamePassword) ||
                                (m_AuthenticationType == AuthentificationType.JasonWebTokenLegacy) ||
                                (m_AuthenticationType == AuthentificationType.JasonWebToken))
                            {
                                if (ServiceCertificate != null)
                                {
                                    m_ServiceHost.Credentials.ServiceCertificate.Certificate = ServiceCertificate;
                                }
                                else
                                {
                                    m_ServiceHost.Credentials.ServiceCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectDistinguishedName, "CN=IpPbx");
                                }
                                if (m_AuthenticationType == AuthentificationType.IpPbxUserNamePassword)
                                    // set our custom username password validator
                                {
                                    m_ServiceHost.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = ms_UserNameValidator;
                                    m_ServiceHost.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
                                }
                                else if (m_AuthenticationType == AuthentificationType.JasonWebTokenLegacy)
                                {
                                    m_ServiceHost.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = ms_JasonWebTokenValidator;
                                    m_ServiceHost.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
                                }
                                else if (m_AuthenticationType == AuthentificationType.JasonWebToken)
                                {
                                    m_ServiceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                                    m_ServiceHost.Authentication.ServiceAuthenticationManager = ms_NamedPipesAuthenticationManager;

                                    List<IAuthorizationPolicy> policies = new List<IAuthorizationPolicy>();
                                    policies.Add(new SWAuthorizationPolicy());
                                    m_ServiceHost.Authorization.ExternalAuthorizationPolicies = new System.Collections.ObjectModel.ReadOnlyCollection<IAuthorizationPolicy>(policies);
                                }
                            }
                            else if (m_AuthenticationType == AuthentificationType.NoneEncrypted )
                            {
                                // NoneEncrypted needs the certificate for transport encryption but
                                // no validator.
                                if (ServiceCertificate != null)
                                {
                                    m_ServiceHost.Credentials.ServiceCertificate.Certificate = ServiceCertificate;
                                }
                                else
                                {
                                    m_ServiceHost.Credentials.ServiceCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectDistinguishedName, "CN=IpPbx");
                                }
                            }

                            // https://msdn.microsoft.com/en-us/library/ms731305(v=vs.90).aspx
                            m_ServiceHost.Authorization.PrincipalPermissionMode = m_AuthenticationType == AuthentificationType.JasonWebToken ? PrincipalPermissionMode.Custom : PrincipalPermissionMode.None;

                            // Every TCP endpoint, whatever its mode, gets SWAuthorizationPolicy as
                            // the only external policy, replacing any list set by the pipe block.
                            List<IAuthorizationPolicy> authorizationPolicies = new List<IAuthorizationPolicy>();
                            authorizationPolicies.Add(new SWAuthorizationPolicy());
                            m_ServiceHost.Authorization.ExternalAuthorizationPolicies = new System.Collections.ObjectModel.ReadOnlyCollection<IAuthorizationPolicy>(authorizationPolicies);
                            ClassTrace.TraceInfo("init", "TCP ServiceEndpoint added for {0}: {1}, ReceiveTimeout={2}", m_ServiceType.Name, strTcpUri, tcpBinding.ReceiveTimeout);
                        }
                    }

                    // Under the same condition as the HTTP base address, metadata is offered by
                    // HTTP GET and through a mex endpoint relative to that address.
                    if ((bHttpAvailable == true)&&(m_bDisableMex==false))
                    {
                        ServiceMetadataBehavior behavior = m_ServiceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                        if (behavior == null)
                        {
                            behavior = new ServiceMetadataBehavior();
                        }
                        behavior.HttpGetEnabled = true;
                        // https://msdn.microsoft.com/en-us/library/ms734672(v=vs.110).aspx
                        behavior.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
                        m_ServiceHost.Description.Behaviors.Add(behavior);
                        // This text replaces any pipe or TCP address as the ToString result.
                        this.description = string.Format("MEX Endpoint for {0}", m_ServiceType.Name);
                        m_ServiceHost.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
                        ClassTrace.TraceInfo("init", "HTTP MEX Endpoint added for {0}", m_ServiceType.Name);
                    }
                    

                    // The Opened handler only writes a trace; Faulted is subscribed in Start,
                    // after a successful Open.
                    m_ServiceHost.Opened += m_ServiceHost_Opened;
                    // Saved so a rebuild after Stop(true) or a fault uses the same HTTP choice.
                    m_bMexAvailable = bHttpAvailable;

                    return m_ServiceHost;
                }
            }

            private void m_ServiceHost_Opened(object sender, EventArgs e)
            {
                ClassTrace.TraceInfo("Opened", "Service {0} has reached state: {1}", m_ServiceType.Name, m_ServiceHost.State);
            }

            /// <summary>
            /// Marks the host as meant to be open before opening it, and subscribes the fault
            /// handler only after Open succeeds. PlatformNotSupportedException is logged and
            /// swallowed, leaving this host unopened while the caller moves on; any other exception
            /// propagates.
            /// </summary>
            public void Start()
            {
                m_bShouldInOpenedState = true;
                try
                {
                    ClassTrace.Trace("Start", string.Format("{0} State: {1} Auth: {2} NamedPipes: {3} Description {4}", ServiceName, m_ServiceHost.State, m_AuthenticationType, m_bNamedPipes, this.description));
                    this.m_ServiceHost.Open();
                    m_ServiceHost.Faulted += m_ServiceHost_Faulted;
                }
                catch (PlatformNotSupportedException e)
                {
                    ClassTrace.TraceError("Start", "{0} Failed: {1}", m_ServiceName, e.Message);
                }
            }

            /// <summary>
            /// Clears the open flag first so the fault handler will not restart the host during
            /// shutdown. Close gets two seconds, and any failure leads to Abort. With reinit, a new
            /// unopened host replaces the old one, ready for Start.
            /// </summary>
            public void Stop(Boolean reinit)
            {
                m_bShouldInOpenedState = false;
                try
                {
                    this.m_ServiceHost.Close(TimeSpan.FromSeconds(2));
                    ClassTrace.TraceInfo("Stop", "Closed successfully");
                }
                catch (Exception e)
                {
                    ClassTrace.TraceWarning("Stop", "Failed with {0}", e.Message);
                    this.m_ServiceHost.Abort();
                    ClassTrace.TraceWarning("Stop", "Aborted successfully");
                }
                if (reinit)
                {
                    m_ServiceHost = CreateService(m_bMexAvailable);
                }
                // After a reinit this logs the new host's state, which is Created.
                ClassTrace.TraceInfo("Stop", "{0} State: {1}", m_ServiceType.Name, m_ServiceHost.State);
            }

            internal void SetParent(WCFHosting hosting)
            {
                // Called by the WCFHosting constructor; the parent is needed for the pipe, TCP and
                // HTTPS addresses.
                m_glHosting = hosting;
            }

            /// <summary>
            /// Restarts a faulted host only if it is still meant to be open, is in the Faulted
            /// state and was built with m_bMexAvailable false. It aborts the host, rebuilds it the
            /// same way and opens it again. Restart errors are logged, not thrown, so the host
            /// stays down until the next Start.
            /// </summary>
            private void m_ServiceHost_Faulted(object sender, EventArgs e)
            {
                ClassTrace.TraceError("Faulted", "Service {0} has state: {1},{2}", m_ServiceType.Name, m_ServiceHost.State, e.ToString());

                if (m_bShouldInOpenedState == true)
                {
                    if (m_ServiceHost.State == CommunicationState.Faulted)
                    {
                        // if there is no MEX binding possible, try again with the old config
                        if (m_bMexAvailable == false)
                        {
                            try
                            {
                                ClassTrace.Trace("Faulted", "Restarting Service {0}.", m_ServiceType.Name);
                                m_ServiceHost.Abort();
                                // Start subscribes this handler on the new host, so a later fault
                                // restarts it again.
                                m_ServiceHost = CreateService(m_bMexAvailable); Start();
                            }
                            catch (Exception ex)
                            {
                                ClassTrace.TraceError("Faulted", "Restart failed with {0}.", ex.Message);
                                if (ClassTrace.TraceSwitch.TraceVerbose == true)
                                {
                                    ClassTrace.TraceException(ex, true);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Looks only at the current host, which after a rebuild stays unopened until Start
            /// runs.
            /// </summary>
            public Boolean IsOpened
            {
                get { return m_ServiceHost.State == CommunicationState.Opened; }
            }

            /// <summary>
            /// Returns the last address or metadata text recorded during the build. REST and
            /// WebSocket configs record none and fall back to the fully qualified type name.
            /// </summary>
            public override string ToString()
            {
                if (description != null)
                {
                    return description;
                }
                return base.ToString();
            }
        }
    }
}
