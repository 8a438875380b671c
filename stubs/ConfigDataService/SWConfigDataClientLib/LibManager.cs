// Stand-in for the CDS client library's connection manager: log-in and the facades, all served from
// the stand-in's store file.
using System.Security.Principal;
using IpPbx.Configuration.Model.Info;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.DCF;
using SWConfigDataClientLib.Proxies.GlobalConfig;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib
{
    public class LibManager
    {
        public string WSBaseUrl { get; set; }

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
            return ConfigDataService.StandIn.Store.Read<GlobalConfigItems>(GlobalConfigItems.StoreKey) ?? new GlobalConfigItems();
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
    }
}
