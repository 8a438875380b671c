// Stand-in for the CDS client library's connection manager: log-in and the facades of the CDS web
// services, all served from the stand-in's store file.
using System.Security.Principal;
using IpPbx.Configuration.Model.Info;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.DCF;
using SWConfigDataClientLib.Proxies.Files;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib
{
    public enum AuthenticationMode
    {
        Windows,
        Credentials
    }

    public enum BaseProtocol
    {
        net_tcp,
        http,
        https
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
            var identity = WindowsIdentity.GetCurrent();
            return new WindowsAuthenticationResult
            {
                Username = identity.Name,
                UserId = new AdminFacade().FindAdminUserId(identity.Name),
                ResultType = WindowsAuthenticationResultType.WindowsAuthenticationResultTypeSuccess,
            };
        }

        /// <summary>
        /// The stand-in keeps no user passwords, so a log-in with user name and password cannot be
        /// checked and is refused as the service refuses unknown credentials.
        /// </summary>
        public UserCredentialsAuthenticationResult ApplyCredentials(string username, string password)
        {
            throw new SBaseException("Log-in with user name and password is not available: the configuration data service stand-in keeps no user passwords.");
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
    }
}
