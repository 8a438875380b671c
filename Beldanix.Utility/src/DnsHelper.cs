using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace Beldanix.Utility
{
    /// <summary>
    /// Name and address of this machine as DNS resolves them.
    /// </summary>
    public static class DnsHelper
    {
        /// <summary>
        /// The fully qualified host name of this machine.
        /// </summary>
        public static async Task<Result<string>> GetHostnameAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var hostEntry = await Dns.GetHostEntryAsync(Dns.GetHostName()).ConfigureAwait(false);
                return Result.Ok(hostEntry.HostName);
            }
            catch (Exception ex)
            {
                return Result.Fail("Could not get host name: " + ex.Message);
            }
        }

        /// <summary>
        /// The first IPv4 address of this machine's host name that is not a loopback address.
        /// </summary>
        public static async Task<Result<IPAddress>> GetOwnIpAddressAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var addresses = await Dns.GetHostAddressesAsync(Dns.GetHostName()).ConfigureAwait(false);
                var address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                return address == null ? Result.Fail("No IPv4 address found for this host") : Result.Ok(address);
            }
            catch (Exception ex)
            {
                return Result.Fail("Could not get own IP address: " + ex.Message);
            }
        }
    }
}
