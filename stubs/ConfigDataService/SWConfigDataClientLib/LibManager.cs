// Stand-in for the CDS client library's connection manager: log-in and the facades of the CDS web
// services, all served from the stand-in's store file. The store is this machine's, so the service
// of another server (WSBaseUrl) cannot be reached.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using IpPbx.Configuration.Model.Info;
using SWConfigDataClientLib.Proxies.AccessProfiles;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.DCF;
using SWConfigDataClientLib.Proxies.FaxAdmin;
using SWConfigDataClientLib.Proxies.FeatureProfiles;
using SWConfigDataClientLib.Proxies.Files;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataClientLib.Proxies.Groups;
using SWConfigDataClientLib.Proxies.Locations;
using SWConfigDataClientLib.Proxies.OpenVpn;
using SWConfigDataClientLib.Proxies.Users;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib
{
    public enum AuthenticationMode
    {
        Windows
    }

    public enum BaseProtocol
    {
        net_tcp
    }

    public class LibManager
    {
        public const int DefaultTCPPort = 9092;

        public string WSBaseUrl { get; set; }

        public AuthenticationMode AuthenticationMode { get; set; }

        public BaseProtocol BaseProtocol { get; set; }

        /// <summary>
        /// Milliseconds a service call may take.
        /// </summary>
        public int RequestTimeout { get; set; } = 30000;

        /// <summary>
        /// Drops the pooled service connections; the stand-in holds none.
        /// </summary>
        public void ClearPool()
        {
        }

        /// <summary>
        /// Logs in with the Windows account of the running process. The stand-in's store is local,
        /// so the account is known when it runs this process; its user id is the admin user id
        /// registered for it, or 0.
        /// </summary>
        public WindowsAuthenticationResult ApplyCurrentWindowsAccount(string domain, bool useTrustedConnection)
        {
            this.CheckServerReachable();
            var identity = WindowsIdentity.GetCurrent();
            return new WindowsAuthenticationResult
            {
                Username = identity.Name,
                UserId = new AdminFacade().FindAdminUserId(identity.Name),
                ResultType = WindowsAuthenticationResultType.WindowsAuthenticationResultTypeSuccess,
            };
        }

        /// <summary>
        /// Logs in with a user's log-in and password as set by UserEnum.SetUserCredentials.
        /// </summary>
        public UserCredentialsAuthenticationResult ApplyCredentials(string username, string password)
        {
            this.CheckServerReachable();
            var userId = UserEnum.FindUserId(username, password);
            return new UserCredentialsAuthenticationResult
            {
                UserName = username,
                UserId = userId,
                ResultType = userId == 0 ? UserCredentialsAuthenticationResultType.UserCredentialsAuthenticationResultTypeFailed
                    : UserCredentialsAuthenticationResultType.UserCredentialsAuthenticationResultTypeSuccess,
            };
        }

        public UserEnum GetUserEnum()
        {
            return new UserEnum();
        }

        public GroupEnum GetGroupEnum()
        {
            return new GroupEnum();
        }

        public LocationEnum GetLocationEnum()
        {
            return new LocationEnum();
        }

        public AccessProfileEnum GetAccessProfileEnum()
        {
            return new AccessProfileEnum();
        }

        public FeatureProfileEnum GetFeatureProfileEnum()
        {
            return new FeatureProfileEnum();
        }

        public GlobalConfigEntry GetGlobalConfigEntry()
        {
            return GlobalConfigEntry.Read();
        }

        public FaxAdminFacade GetFaxAdminFacade()
        {
            return new FaxAdminFacade();
        }

        public GlobalConfigItems GetGlobalConfigItems()
        {
            return new GlobalConfigItems();
        }

        public GlobalConfigEnum GetGlobalConfigEnum()
        {
            return new GlobalConfigEnum();
        }

        public AdminFacade GetAdminFacade()
        {
            return new AdminFacade();
        }

        public DcfFacade GetDcfFacade()
        {
            return new DcfFacade();
        }

        public FilesFacade GetFilesFacade()
        {
            return new FilesFacade();
        }

        public OpenVpnFacade GetOpenVpnFacade()
        {
            return new OpenVpnFacade();
        }

        /// <summary>
        /// The service is reached on this machine only: WSBaseUrl empty, ".", localhost, a loopback
        /// address or this machine's name or address.
        /// </summary>
        private void CheckServerReachable()
        {
            var host = (this.WSBaseUrl ?? string.Empty).Trim();
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                host = uri.Host;
            }
            if (host.Length == 0 || host == "." || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (IPAddress.TryParse(host, out var address) && (IPAddress.IsLoopback(address)
                || NetworkInterface.GetAllNetworkInterfaces().SelectMany(x => x.GetIPProperties().UnicastAddresses).Any(x => x.Address.Equals(address))))
            {
                return;
            }
            throw new SBaseException("The configuration data service on '" + host + "' cannot be reached.");
        }
    }
}
