// Stand-in for the CDS shared library's HTTP.sys configuration (URL reservations and SSL certificate
// bindings, as netsh http keeps them): the reservations and bindings are kept in the stand-in's store
// file ("HttpConfig/UrlReservations", "HttpConfig/SslBindings"); a binding's certificate must be in
// the local machine's personal store, as HTTP.sys requires.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using ConfigDataService.StandIn;

namespace SWConfigDataSharedLib.Config
{
    public static class HttpConfig
    {
        private const string UrlReservationsKey = "HttpConfig/UrlReservations";
        private const string SslBindingsKey = "HttpConfig/SslBindings";
        private const string AlreadyExists = "Cannot create a file when that file already exists.";
        private const string NotFound = "The system cannot find the file specified.";

        public static bool UrlRegister(bool https, string baseUrl, int port, out string result, NTAccount account = null)
        {
            var url = Url(https, baseUrl, port);
            var added = false;
            Store.Update<List<UrlReservation>>(UrlReservationsKey, list =>
            {
                if (list.Any(r => r.Url.Equals(url, StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }

                // Without an account the reservation is for the network service, as for the services.
                list.Add(new UrlReservation { Url = url, Account = account?.Value ?? @"NT AUTHORITY\NETWORK SERVICE" });
                added = true;
            });
            result = added ? "URL reservation successfully added: " + url : "URL reservation add failed, Error: 183 " + AlreadyExists;
            return added;
        }

        public static bool IsUrlRegistered(bool https, string baseUrl, int port, out string result)
        {
            var url = Url(https, baseUrl, port);
            var reservation = (Store.Read<List<UrlReservation>>(UrlReservationsKey) ?? new List<UrlReservation>())
                .FirstOrDefault(r => r.Url.Equals(url, StringComparison.OrdinalIgnoreCase));
            result = reservation == null ? string.Empty : "Reserved URL: " + reservation.Url + " User: " + reservation.Account;
            return reservation != null;
        }

        public static bool UrlDeleteRegisteration(bool https, string baseUrl, int port, out string result)
        {
            var url = Url(https, baseUrl, port);
            var removed = 0;
            Store.Update<List<UrlReservation>>(UrlReservationsKey, list => removed = list.RemoveAll(r => r.Url.Equals(url, StringComparison.OrdinalIgnoreCase)));
            result = removed > 0 ? "URL reservation successfully deleted: " + url : "URL reservation delete failed, Error: 2 " + NotFound;
            return removed > 0;
        }

        public static bool SetSslCertificate(int port, Guid appId, string thumbprint, out string result)
        {
            if (FindCertificate(thumbprint) == null)
            {
                result = "SSL Certificate add failed, Error: 1312 A specified logon session does not exist. It may already have been terminated.";
                return false;
            }

            var ipPort = IpPort(port);
            var added = false;
            Store.Update<List<SslBinding>>(SslBindingsKey, list =>
            {
                if (list.Any(b => b.IpPort == ipPort))
                {
                    return;
                }

                list.Add(new SslBinding { IpPort = ipPort, Thumbprint = thumbprint.ToUpperInvariant(), AppId = appId });
                added = true;
            });
            result = added ? "SSL Certificate successfully added" : "SSL Certificate add failed, Error: 183 " + AlreadyExists;
            return added;
        }

        /// <summary>
        /// The certificate bound to the port, from the local machine's personal store; null when no
        /// certificate is bound or the bound one is no longer in the store.
        /// </summary>
        public static X509Certificate2 GetSslCertificate(int port, out Guid appId, out string result)
        {
            var binding = (Store.Read<List<SslBinding>>(SslBindingsKey) ?? new List<SslBinding>()).FirstOrDefault(b => b.IpPort == IpPort(port));
            appId = binding?.AppId ?? Guid.Empty;
            if (binding == null)
            {
                result = "No SSL certificate bound to " + IpPort(port);
                return null;
            }

            var certificate = FindCertificate(binding.Thumbprint);
            result = certificate == null ? "The certificate " + binding.Thumbprint + " bound to " + binding.IpPort + " is not in the store" : string.Empty;
            return certificate;
        }

        public static bool DeleteSslCertificate(int port, out string result)
        {
            var removed = 0;
            Store.Update<List<SslBinding>>(SslBindingsKey, list => removed = list.RemoveAll(b => b.IpPort == IpPort(port)));
            result = removed > 0 ? "SSL Certificate successfully deleted" : "SSL Certificate deletion failed, Error: 2 " + NotFound;
            return removed > 0;
        }

        private static string Url(bool https, string baseUrl, int port) => (https ? "https" : "http") + "://+:" + port + "/" + baseUrl + "/";

        private static string IpPort(int port) => "0.0.0.0:" + port;

        private static X509Certificate2 FindCertificate(string thumbprint)
        {
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                return null;
            }

            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                return found.Count == 0 ? null : found[0];
            }
            finally
            {
                store.Close();
            }
        }
    }

    public class UrlReservation
    {
        public string Url { get; set; }

        public string Account { get; set; }
    }

    public class SslBinding
    {
        public string IpPort { get; set; }

        public string Thumbprint { get; set; }

        public Guid AppId { get; set; }
    }
}
