// Stand-in for the CDS shared library's HTTP.sys configuration (URL reservations and SSL
// certificate bindings, as netsh http keeps them): kept in the CDS stand-in's store under
// "HttpConfig"; a binding names a certificate of the LocalMachine\My store.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using ConfigDataService.StandIn;

namespace SWConfigDataSharedLib.Config
{
    public enum HttpConfiguration
    {
        IpPbxCds,
        IpPbxMgmt,
        IpPbxCertDownload
    }

    public class UrlReservation
    {
        public string Url { get; set; }

        public string Account { get; set; }
    }

    public class SslBinding
    {
        public int Port { get; set; }

        public Guid AppId { get; set; }

        public string Thumbprint { get; set; }
    }

    public class HttpConfigData
    {
        public List<UrlReservation> UrlReservations { get; set; } = new List<UrlReservation>();

        public List<SslBinding> SslBindings { get; set; } = new List<SslBinding>();
    }

    public static class HttpConfig
    {
        public const string StoreKey = "HttpConfig";

        public static string Url(bool https, string baseUrl, int port)
        {
            return string.Format("{0}://+:{1}/{2}/", https ? "https" : "http", port, baseUrl);
        }

        public static HttpConfigData Read()
        {
            return Store.Read<HttpConfigData>(StoreKey) ?? new HttpConfigData();
        }

        public static bool IsUrlRegistered(bool https, string baseUrl, int port, out string result)
        {
            var url = Url(https, baseUrl, port);
            var registered = Read().UrlReservations.Exists(x => string.Equals(x.Url, url, StringComparison.OrdinalIgnoreCase));
            result = registered ? "Reserved URL: " + url : "The system cannot find the file specified: " + url;
            return registered;
        }

        public static bool UrlRegister(bool https, string baseUrl, int port, out string result, NTAccount account = null)
        {
            var url = Url(https, baseUrl, port);
            var user = account?.Value ?? @"NT AUTHORITY\NETWORK SERVICE";
            var added = false;
            Store.Update<HttpConfigData>(StoreKey, data =>
            {
                if (!data.UrlReservations.Exists(x => string.Equals(x.Url, url, StringComparison.OrdinalIgnoreCase)))
                {
                    data.UrlReservations.Add(new UrlReservation { Url = url, Account = user });
                    added = true;
                }
            });
            result = added ? "URL reservation successfully added: " + url + " (" + user + ")" : "Url reservation add failed, Error: 183 Cannot create a file when that file already exists: " + url;
            return added;
        }

        public static bool UrlDeleteRegisteration(bool https, string baseUrl, int port, out string result)
        {
            var url = Url(https, baseUrl, port);
            var removed = 0;
            Store.Update<HttpConfigData>(StoreKey, data => removed = data.UrlReservations.RemoveAll(x => string.Equals(x.Url, url, StringComparison.OrdinalIgnoreCase)));
            result = removed > 0 ? "URL reservation successfully deleted: " + url : "Url reservation delete failed, Error: 2 The system cannot find the file specified: " + url;
            return removed > 0;
        }

        /// <summary>
        /// The certificate bound to 0.0.0.0:port, null when there is no binding or its certificate
        /// is no longer in the LocalMachine\My store.
        /// </summary>
        public static X509Certificate2 GetSslCertificate(int port, out Guid appId, out string result)
        {
            var binding = Read().SslBindings.Find(x => x.Port == port);
            appId = binding?.AppId ?? Guid.Empty;
            if (binding == null)
            {
                result = "No SSL certificate bound to 0.0.0.0:" + port;
                return null;
            }
            var certificate = FindCertificate(binding.Thumbprint);
            result = certificate == null ? "Bound certificate " + binding.Thumbprint + " not found in LocalMachine\\My" : "Certificate " + binding.Thumbprint + " bound to 0.0.0.0:" + port;
            return certificate;
        }

        public static bool SetSslCertificate(int port, Guid appId, string thumbprint, out string result)
        {
            if (FindCertificate(thumbprint) == null)
            {
                result = "SSL Certificate add failed, Error: 1312 A specified logon session does not exist. Certificate " + thumbprint + " not in LocalMachine\\My";
                return false;
            }
            var added = false;
            Store.Update<HttpConfigData>(StoreKey, data =>
            {
                if (!data.SslBindings.Exists(x => x.Port == port))
                {
                    data.SslBindings.Add(new SslBinding { Port = port, AppId = appId, Thumbprint = thumbprint });
                    added = true;
                }
            });
            result = added ? "SSL Certificate successfully added to 0.0.0.0:" + port : "SSL Certificate add failed, Error: 183 Cannot create a file when that file already exists: 0.0.0.0:" + port;
            return added;
        }

        public static bool DeleteSslCertificate(int port, out string result)
        {
            var removed = 0;
            Store.Update<HttpConfigData>(StoreKey, data => removed = data.SslBindings.RemoveAll(x => x.Port == port));
            result = removed > 0 ? "SSL Certificate successfully deleted from 0.0.0.0:" + port : "SSL Certificate deletion failed, Error: 2 The system cannot find the file specified: 0.0.0.0:" + port;
            return removed > 0;
        }

        private static X509Certificate2 FindCertificate(string thumbprint)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint ?? string.Empty, false);
                return found.Count > 0 ? found[0] : null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
