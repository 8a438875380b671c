using System;
using System.Net;

namespace Beldanix.Utility
{
    /// <summary>
    /// Checks of host names and ports given on the command line.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// True for a DNS name or an IPv4/IPv6 address.
        /// </summary>
        public static bool IsValidHost(string host)
        {
            return !string.IsNullOrWhiteSpace(host) && Uri.CheckHostName(host) != UriHostNameType.Unknown;
        }

        /// <summary>
        /// True for a TCP port from 1 to 65535; 0 is no port to connect to.
        /// </summary>
        public static bool IsValidPort(int port)
        {
            return port > IPEndPoint.MinPort && port <= IPEndPoint.MaxPort;
        }
    }
}
