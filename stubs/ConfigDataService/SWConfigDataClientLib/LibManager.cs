// Stand-in for the CDS client library's connection manager: the facades of the CDS web services,
// which the stand-in serves from its store.
using SWConfigDataClientLib.Proxies.DCF;
using SWConfigDataClientLib.Proxies.Files;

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
